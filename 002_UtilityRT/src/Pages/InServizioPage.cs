/*
 * Puts the printer into service by running PerformInServizio on a BackgroundWorker while a wait
 * dialog is shown. The completion handler closes and disposes that dialog, then reports the thrown
 * exception, the printer's error message and code, or a success toast.
 */
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;
using UtilityRTLib.Utils;
using UtilityRT.Message;
using UtilityRT.Log;
using UtilityRT.Utils;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per InServizioPage.xaml
    /// </summary>
    public partial class InServizioPage : Page
    {
        public InServizioPage()
        {
            InitializeComponent();
        }

        private void InServizio_Click(object sender, RoutedEventArgs e)
        {
            Window owner = Window.GetWindow(this);
            WaitOperation wo = new WaitOperation();

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            // Only the printer call runs off the UI thread; the page and its dialogs are touched
            // only in RunWorkerCompleted.
            backgroundWorker.DoWork += (snd, ea) =>
            {
                AEResponse resp_ = new AEResponse();
                resp_ = GlobalConst.printer.PerformInServizio();
                ea.Result = resp_;
            };

            backgroundWorker.RunWorkerCompleted += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();
                this.Focus();
                if (ea.Error != null)
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Procedura di messa in servizio Fallita", ea.Error.Message, "");
                    return;
                }
                // ea.Result is read only after the Error check, since reading it when DoWork threw
                // would rethrow the exception.
                AEResponse resp_ = (ea.Result as AEResponse);

                if (resp_.containsErrors())
                {
                    CustomMessage.Show(Window.GetWindow(this),
                        CustomMessage.ERROR, "Errore", "Procedura di messa in servizio Fallita", resp_.printerErrorMessage, resp_.errorCode);
                }
                else
                {
                    Toast.Show(Window.GetWindow(this), "Dispositivo messo in servizio correttamente", 3000);
                }
            };

            // The wait dialog is shown after the worker starts and is closed only from the
            // completion handler, whichever outcome occurs.
            backgroundWorker.RunWorkerAsync();

            wo.Show(owner);
        }
    }
}
