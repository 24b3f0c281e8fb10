/*
 * Drives test operations of a LotterySplash helper against GlobalConst.printer: a single test
 * receipt, a repeated stress run, and refund and void requests built from numbers and a date typed
 * on the page. Longer calls run on a BackgroundWorker behind a WaitOperation dialog that the
 * completion handler closes. Setting the lottery code, clearing FS and testWblock run directly in
 * their click handlers. The response field carries each receipt result from the worker to its
 * completion handler, and count and qta keep a stress run's progress between its repeated starts.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using UtilityRT.Message;
using UtilityRT.Utils;
using UtilityRTLib;
using UtilityRTLib.Enum;
using UtilityRTLib.Utils;

namespace UtilityRT.Pages
{
    public partial class TestLotteriaPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Created once in the constructor and shared by every handler, so the code set by SetCode
        /// stays on it for later receipts.
        /// </summary>
        private LotterySplash lottery;
        /// <summary>
        /// Written by DoWork and read by RunWorkerCompleted; it keeps the last result until the
        /// next receipt overwrites it.
        /// </summary>
        private LotteryResponse response;

        /// <summary>
        /// Number of receipts a stress run should print, reread from txtQta on every Stress call.
        /// </summary>
        private int qta;
        /// <summary>
        /// Receipts completed in the current stress run; reset to 0 on failure or when the run
        /// ends.
        /// </summary>
        private int count;
        public TestLotteriaPage()
        {
            InitializeComponent();

            txtPack.Content = LotterySplash.MIN_PACKTO_PROCESS;
            lottery = new LotterySplash(GlobalConst.printer, 0);
        }

        /// <summary>
        /// Prints one test receipt; the result is stored in the response field and a failure is
        /// reported.
        /// </summary>
        private void TestLottery(object sender, RoutedEventArgs e)
        {
			Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                response = lottery.testScontrino();
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();

                this.Focus();
                // If testScontrino throws inside DoWork, the exception arrives in ea.Error and
                // response was not reassigned, so this is checked before response is read.
                if (ea.Error != null)
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Test scontrino fallito", ea.Error.Message, "");
                    return;
                }
                AEResponse resp = response as AEResponse;
                if (resp.containsErrors())
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Test scontrino fallito", resp.errorDescription + resp.printerErrorMessage, resp.errorCode);
            };

			bw.RunWorkerAsync();

			wo.Show(window);
        }

        private void SetCode(object sender, RoutedEventArgs e)
        {
            lottery.setLotteryCode("TSTXYZ01");
        }

        private void Stress(object sender, RoutedEventArgs e)
        {
            // Every pass sets the fixed test lottery code before printing, so each receipt of the
            // run carries it.
            SetCode(null, null);

            // int.Parse throws on empty or non-numeric text before any worker starts; 0 is turned
            // into 1 so at least one receipt is printed.
            qta = int.Parse(txtQta.Text);
            if (qta == 0) qta = 1;

			Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                response = lottery.testScontrino();
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();

                this.Focus();

                // A failed receipt stops the run and is reported instead of being counted.
                if (ea.Error != null)
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Test scontrino fallito", ea.Error.Message, "");
                    count = 0;
                    counter.Text = "0";
                    return;
                }
                AEResponse resp = response as AEResponse;
                if (resp.containsErrors())
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Test scontrino fallito", resp.errorDescription + resp.printerErrorMessage, resp.errorCode);
                    count = 0;
                    counter.Text = "0";
                    return;
                }

                // count drives the loop while incCount only bumps the displayed number; both are
                // reset to 0 together so they stay in step.
                count++;
                incCount();

                // With qta 3, after receipts one and two the handler waits 2000 ms and calls
                // Stress again, which starts a new worker and wait dialog. After the third, count
                // equals qta and both counters return to 0. A negative qta also stops after one
                // receipt.
                if (count < qta)
                {
                    Thread.Sleep(2000);
                    SetCode(null, null);
                    Stress(null, null);
                }
                else
                {
                    count = 0;
                    counter.Text = "0";
                }
            };

			bw.RunWorkerAsync();

			wo.Show(window);
		}
        /// <summary>
        /// Works from counter.Text rather than the count field, so the displayed value is the one
        /// incremented.
        /// </summary>
        private void incCount()
        {
            int c = int.Parse(counter.Text);
            c++;
            counter.Text = c.ToString();
        }
        private void RemoveFS(object sender, RoutedEventArgs e)
        {
            lottery.clearFS();
        }
        private void verReso(object sender, RoutedEventArgs e)
        {
        }
        private void pageOpened(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void Reso(object sender, RoutedEventArgs e)
        {
            // Each box is parsed and zero-padded, receipt numbers to four digits and day, month
            // and year to two: 7 becomes 0007 and 3 becomes 03. Longer values keep their full
            // length, and empty or non-numeric text throws before the worker starts.
            string zeta = string.Format("{0:D4}", int.Parse(txtZeta.Text));
            string docn = string.Format("{0:D4}", int.Parse(txtDocn.Text));
            string gg = string.Format("{0:D2}", int.Parse(txtDay.Text));
            string mm = string.Format("{0:D2}", int.Parse(txtMonth.Text));
            string aa = string.Format("{0:D2}", int.Parse(txtYear.Text));

            Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                // The result of testRefound is not kept and the completion handler only closes the
                // dialog and restores focus, so the page shows no outcome.
                lottery.testRefound(zeta, docn, gg, mm, aa);
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();

                this.Focus();
            };

			bw.RunWorkerAsync();

			wo.Show(window);
        }
        private void verAnnullo(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Same input formatting and background flow as Reso, but the values go to testNull.
        /// </summary>
        private void Annullo(object sender, RoutedEventArgs e)
        {
            string zeta = string.Format("{0:D4}", int.Parse(txtZeta.Text));
            string docn = string.Format("{0:D4}", int.Parse(txtDocn.Text));
            string gg = string.Format("{0:D2}", int.Parse(txtDay.Text));
            string mm = string.Format("{0:D2}", int.Parse(txtMonth.Text));
            string aa = string.Format("{0:D2}", int.Parse(txtYear.Text));

            Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                lottery.testNull(zeta, docn, gg, mm, aa);
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();

                this.Focus();
            };

			bw.RunWorkerAsync();

			wo.Show(window);
        }
        private void wBlock(object sender, RoutedEventArgs e)
        {
            lottery.testWblock();
        }
    }
}
