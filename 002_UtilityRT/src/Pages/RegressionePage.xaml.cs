/*
 * Runs the printer's regression procedure on a BackgroundWorker: DoWork calls
 * GlobalConst.printer.PerformRegresso and passes the AEResponse out through ea.Result. Meanwhile a
 * WaitOperation dialog is shown over the owning window. On completion the dialog is closed and
 * disposed and focus goes back to the page. An error dialog with the printer's message and code is
 * then shown, or a success toast if the response has no errors.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using UtilityRT.Utils;
using UtilityRTLib.Utils;

namespace UtilityRT.Pages
{
    public partial class RegressionePage : Page
    {
        public RegressionePage()
        {
            InitializeComponent();
        }
        private void Regressione_Click(object sender, RoutedEventArgs e)
        {
			Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                AEResponse ae = new AEResponse();
                ae = GlobalConst.printer.PerformRegresso();

                ea.Result = ae;
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();

                this.Focus();

                AEResponse ae = ea.Result as AEResponse;
                // The early return keeps the success toast from showing after an error dialog.
                if (ae.containsErrors())
                {
                    Message.CustomMessage.Show(Window.GetWindow(this),
                        Message.CustomMessage.ERROR, "Errore", "Procedura di regressione fallita",
                        ae.printerErrorMessage, ae.errorCode);
                    return;
                }

                Toast.Show(Window.GetWindow(this), "Regressione eseguita correttamente", 3000);
            };

			bw.RunWorkerAsync();

			wo.Show(window);
        }
    }
}
