/*
 * Prints three report types on GlobalConst.printer over the date range typed into dateStart and
 * dateEnd. Each click converts both dates from dd/MM/yyyy to the ddMMyy form passed to
 * PerformPrintReport. It then runs that call with a fixed PrinterReportType on a BackgroundWorker
 * while a WaitOperation dialog is shown. The completion handler closes the dialog, restores focus
 * and shows an error dialog only when the AEResponse reports errors; success shows no message.
 * Only the sent-reports button refuses to run without valid dates.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using UtilityRT.Utils;
using UtilityRTLib.Utils;
using UtilityRTLib.Enum;

namespace UtilityRT.Pages
{
    public partial class StampaReportPage : Page
    {
        public StampaReportPage()
        {
            InitializeComponent();
        }
        private void StampaRiepilogo_Click(object sender, RoutedEventArgs e)
        {
            string sd = dateStart.Text.Trim();
            string ed = dateEnd.Text.Trim();

            String parsedStartDate = "";
            String parsedStopDate = "";

            // Both dates are parsed inside one try, so text that does not match dd/MM/yyyy in
            // either box blanks both values rather than leaving one of them set.
            try
            {
                DateTime date1 = DateTime.ParseExact(sd, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                DateTime date2 = DateTime.ParseExact(ed, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                // The four-digit year is cut to two digits while day and month stay two-digit, so
                // a 10-character dd/MM/yyyy entry becomes a 6-character ddMMyy string.
                parsedStartDate = date1.ToString("ddMMyy");
                parsedStopDate = date2.ToString("ddMMyy");
            } catch (Exception)
            {
                // This handler does not stop on blank dates: PerformPrintReport is still called
                // with empty strings for both bounds.
                parsedStartDate = "";
                parsedStopDate = "";
            }


            Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                AEResponse ae = new AEResponse();
                // parsedStartDate and parsedStopDate are captured by the lambda and read on the
                // worker thread; nothing changes them after RunWorkerAsync.
                ae = GlobalConst.printer.PerformPrintReport(PrinterReportType.RT_REPORT_STATO_MF, parsedStartDate, parsedStopDate);

                ea.Result = ae;
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
				wo.CloseDialog();
				wo.DisposeDialog();

                this.Focus();

                AEResponse ae = ea.Result as AEResponse;
                // Only failures produce feedback; a successful print just closes the wait dialog.
                if (ae.containsErrors())
                {
                    Message.CustomMessage.Show(Window.GetWindow(this),
                        Message.CustomMessage.ERROR, "Errore", "Errore Stampante",
                        ae.printerErrorMessage, ae.errorCode);
                }
            };

			bw.RunWorkerAsync();

			wo.Show(window);
        }

        /// <summary>
        /// Same flow as StampaRiepilogo_Click but with report type RT_REPORT_ID_FAILED; blank dates
        /// left by a failed parse are passed on unchanged.
        /// </summary>
        private void ReportZ_Click(object sender, RoutedEventArgs e)
        {
            string sd = dateStart.Text.Trim();
            string ed = dateEnd.Text.Trim();

            String parsedStartDate = "";
            String parsedStopDate = "";

            try
            {
                DateTime date1 = DateTime.ParseExact(sd, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                DateTime date2 = DateTime.ParseExact(ed, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                parsedStartDate = date1.ToString("ddMMyy");
                parsedStopDate = date2.ToString("ddMMyy");
            }
            catch (Exception)
            {
                parsedStartDate = "";
                parsedStopDate = "";
            }

            Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                AEResponse ae = new AEResponse();
                ae = GlobalConst.printer.PerformPrintReport(UtilityRTLib.Enum.PrinterReportType.RT_REPORT_ID_FAILED, parsedStartDate, parsedStopDate);

                ea.Result = ae;
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
				wo.CloseDialog();
				wo.DisposeDialog();

                this.Focus();

                AEResponse ae = ea.Result as AEResponse;
                if (ae.containsErrors())
                {
                    Message.CustomMessage.Show(Window.GetWindow(this),
                        Message.CustomMessage.ERROR, "Errore", "Errore Stampante",
                        ae.printerErrorMessage, ae.errorCode);
                }
            };

			bw.RunWorkerAsync();

			wo.Show(window);
        }

        private void ReportZInviate_Click(object sender, RoutedEventArgs e)
        {
            string sd = dateStart.Text.Trim();
            string ed = dateEnd.Text.Trim();

            String parsedStartDate = "";
            String parsedStopDate = "";

            try
            {
                DateTime date1 = DateTime.ParseExact(sd, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                DateTime date2 = DateTime.ParseExact(ed, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                parsedStartDate = date1.ToString("ddMMyy");
                parsedStopDate = date2.ToString("ddMMyy");

            } catch (Exception)
            {
                parsedStartDate = "";
                parsedStopDate = "";
            }

            // Blank values come either from empty boxes or from the catch above, so one bad date
            // is enough to show the warning and return before any worker or wait dialog is
            // created.
            if (string.IsNullOrEmpty(parsedStartDate) || string.IsNullOrEmpty(parsedStopDate))
            {
                Message.CustomMessage.Show(Window.GetWindow(this),
                        Message.CustomMessage.WARNING, "Attenzione", 
                        "Comando non valido.\nE' necessario inserire le date");

                return;
            }

            Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                AEResponse ae = new AEResponse();
                // Only reached with both dates in ddMMyy form, since the check above filters out
                // the blank case.
                ae = GlobalConst.printer.PerformPrintReport(UtilityRTLib.Enum.PrinterReportType.RT_REPORT_ID_OPER_BYDATE, parsedStartDate, parsedStopDate);

                ea.Result = ae;
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
				wo.CloseDialog();
				wo.DisposeDialog();
				
                this.Focus();

                AEResponse ae = ea.Result as AEResponse;
                if (ae.containsErrors())
                {
                    Message.CustomMessage.Show(Window.GetWindow(this),
                        Message.CustomMessage.ERROR, "Errore", "Errore Stampante",
                        ae.printerErrorMessage, ae.errorCode);
                }
            };

			// As in the other handlers, the worker starts before the dialog is shown and the
			// completion handler is the only place that closes it.
			bw.RunWorkerAsync();

			wo.Show(window);
        }
    }
}
