/*
 * Runs two printer operations, key generation and performRestoreCert, each on a BackgroundWorker
 * behind a WaitOperation dialog that the completion handler closes before reporting. Both handlers
 * check the worker exception first and then the AEResponse errors. Key generation also translates
 * printer messages of the form ERR plus a number into a description from UtilityRTLib.Errors,
 * while the restore path shows only a generic failure.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using UtilityRT.Message;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per GeneraChiavePage.xaml
    /// </summary>
    public partial class GeneraChiavePage : Page
    {
        public GeneraChiavePage()
        {
            InitializeComponent();
        }

        private void GenerateKey_Click(object sender, RoutedEventArgs e)
        {
            GeneratePrivateKey();
        }
        
        /// <summary>
        /// Public, so callers other than the button click can start the same worker and dialog
        /// flow.
        /// </summary>
        public void GeneratePrivateKey()
        {
            Window parentWindow = Window.GetWindow(this);

            WaitOperation waitOperation = new WaitOperation();
            BackgroundWorker waitWorker = new BackgroundWorker();
            waitWorker.DoWork += (snd, ea) => 
            {
                UtilityRTLib.Utils.AEResponse resp = new UtilityRTLib.Utils.AEResponse();
                resp = Utils.GlobalConst.printer.performKeyGeneration();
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
                    // Error is read before Result because Result throws when DoWork ended with an
                    // exception.
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore Stampante", ea.Error.Message, "");
                    return;
                }
                UtilityRTLib.Utils.AEResponse res = ea.Result as UtilityRTLib.Utils.AEResponse;
                if (res.containsErrors())
                {
                    string errorDescription;
                    string errorCode;

                    // A message of ERR followed by a number has its first three characters cut off.
                    // For example, "ERR12" gives code "12", and its description is looked up in
                    // Errors.
                    int code;
                    // A message that is just "ERR", or that has non-digits after it such as
                    // "ERRX", fails TryParse and keeps the original text and errorCode.
                    if (res.printerErrorMessage.StartsWith("ERR") && int.TryParse(res.printerErrorMessage.Substring(3), out code))
                    {
                        errorDescription = UtilityRTLib.Errors.getErrorDesc(code);
                        // The displayed code is the raw text after ERR, so "ERR07" shows "07"
                        // while the lookup uses the number 7.
                        errorCode = res.printerErrorMessage.Substring(3);
                    }
                    else
                    {
                        errorDescription = res.printerErrorMessage;
                        errorCode = res.errorCode;
                    }

                    CustomMessage.Show(Window.GetWindow(this), 
                                       CustomMessage.ERROR,
                                       "Errore",
                                       "Errore Stampante",
                                       errorDescription,
                                       errorCode);
                    return;
                }
                Toast.Show(Window.GetWindow(this), "Generazione Chiavi eseguita con successo.", 3000);
            };
            waitWorker.RunWorkerAsync();
            waitOperation.Show(parentWindow);
        }
        /// <summary>
        /// Calls performRestoreCert. Unlike key generation, a failed response shows only a generic
        /// message without the printer's text or code.
        /// </summary>
        private void Sincronizza_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);

            WaitOperation waitOperation = new WaitOperation();
            BackgroundWorker waitWorker = new BackgroundWorker();
            waitWorker.DoWork += (snd, ea) => 
            {
                UtilityRTLib.Utils.AEResponse resp = new UtilityRTLib.Utils.AEResponse();
                resp = Utils.GlobalConst.printer.performRestoreCert();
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
                    // Only a DoWork exception carries detail into the dialog here, through
                    // ea.Error.Message.
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Sincronizzazione fallita", ea.Error.Message, "");
                    return;
                }
                UtilityRTLib.Utils.AEResponse res = ea.Result as UtilityRTLib.Utils.AEResponse;
                if (res.containsErrors())
                {
                    CustomMessage.Show(Window.GetWindow(this), 
                                       CustomMessage.ERROR,
                                       "Errore",
                                       "Sincronizzazione fallita");

                    return;
                }
                Toast.Show(Window.GetWindow(this), "Sincronizzazione effettuata con successo", 3000);
            };
            waitWorker.RunWorkerAsync();
            waitOperation.Show(parentWindow);
        }

    }
}
