/*
 * Runs the printer's in-service procedure from a button click without freezing the page. A
 * BackgroundWorker calls GlobalConst.printer.PerformInServizio and hands the AEResponse back
 * through ea.Result, while a WaitOperation dialog is shown over the owning window. When the worker
 * completes, the dialog is closed and disposed and focus returns to the page. The response then
 * decides between an error dialog with the printer's message and code, or a success toast.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using UtilityRTLib.Utils;
using UtilityRT.Utils;

namespace UtilityRT.Pages
{
    public partial class ProgressionePage : System.Windows.Controls.Page
    {
        public ProgressionePage()
        {
            InitializeComponent();
        }

        private void Progressione_Click(object sender, RoutedEventArgs e)
        {
			Window window = Window.GetWindow(this);

			WaitOperation wo = new WaitOperation();

			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (snd, ea) =>
            {
                AEResponse ae = new AEResponse();
                ae = GlobalConst.printer.PerformInServizio();

                ea.Result = ae;
            };

            bw.RunWorkerCompleted += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();

                this.Focus();

                AEResponse ae = ea.Result as AEResponse;
                // A response with errors returns right after the error dialog, so the success
                // toast appears only when containsErrors is false.
                if (ae.containsErrors())
                {
                    Message.CustomMessage.Show(Window.GetWindow(this),
                        Message.CustomMessage.ERROR, "Errore", "Procedura di progressione Fallita",
                        ae.printerErrorMessage, ae.errorCode);
                    return;
                }

                Toast.Show(Window.GetWindow(this), "Progressione eseguita correttamente", 3000);
            };

			// The worker is started before the wait dialog is shown, and only the completion
			// handler closes that dialog.
			bw.RunWorkerAsync();

			wo.Show(window);
        }
    }
}
