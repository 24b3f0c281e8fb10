/*
 * Forces a send through the printer on a BackgroundWorker while a WaitOperation dialog is shown,
 * then reports the worker exception, the AEResponse error or success.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using UtilityRT.Message;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per ForzaInvioPage.xaml
    /// </summary>
    public partial class ForzaInvioPage : Page
    {
        public ForzaInvioPage()
        {
            InitializeComponent();
        }

        private void InvioManuale_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);

            WaitOperation waitOperation = new WaitOperation();
            BackgroundWorker waitWorker = new BackgroundWorker();
            waitWorker.DoWork += (snd, ea) =>
            {
                UtilityRTLib.Utils.AEResponse resp = new UtilityRTLib.Utils.AEResponse();
                // All four arguments are constants, so every click issues the same request.
                resp = Utils.GlobalConst.printer.performForceZSend(null, UtilityRTLib.Enum.EnvironmentEnum.SERVER_SANDBOX, "", false);
                ea.Result = resp;
            };
            waitWorker.RunWorkerCompleted += (snd, ea) =>
            {
                // Operazione terminata
                waitOperation.CloseDialog();
                waitOperation.DisposeDialog();
                this.Focus();//Per scatenare evento LostFocus sul textbox
                //Qui ho finito
                if (ea.Error != null)
                {
                    // Checked before Result, since reading Result after a DoWork exception throws.
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore Stampante", ea.Error.Message, "");
                    return;
                }
                UtilityRTLib.Utils.AEResponse res = ea.Result as UtilityRTLib.Utils.AEResponse;
                if (res.containsErrors())
                {
                    // Unlike the other pages, this failure dialog shows errorDescription rather
                    // than printerErrorMessage.
                    CustomMessage.Show(Window.GetWindow(this),
                                       CustomMessage.ERROR,
                                       "Errore",
                                       "Errore Stampante",
                                       res.errorDescription,
                                       res.errorCode);

                    return;
                }
                Toast.Show(Window.GetWindow(this), "Invio manuale eseguito con successo", 3000);
            };
            waitWorker.RunWorkerAsync();
            waitOperation.Show(parentWindow);
        }
    }
}
