/*
 * Registers the printer with a remote census service, using the fiscal code and VAT number typed
 * on the page. A click checks the global connection flag, reads both text boxes and asks the
 * printer for its fiscal ID. A factory-date lookup on the server then decides whether a
 * server-side printer check must pass before the census runs. The census itself runs on a
 * BackgroundWorker behind a wait dialog, and after it succeeds the printer status is updated on
 * the server with the same fiscal ID. Some HTTP conflict errors offer key regeneration and then
 * restart the whole flow from the click handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UtilityRT.Message;
using UtilityRT.Utils;
using UtilityRTLib;
using UtilityRTLib.ResponseApi;
using UtilityRTLib.Utils;

namespace UtilityRT.Pages
{

    public partial class CensimentoPage : Page
    {
        /// <summary>
        /// A new instance is assigned on every census attempt; inside the worker lambdas a local
        /// variable with the same name shadows this field.
        /// </summary>
        private APIBaseResponse response;

        public CensimentoPage()
        {
            InitializeComponent();
        }

        private void Censimento_Click(object sender, RoutedEventArgs e)
        {
            censimentoClicked();
        }

        /// <summary>
        /// Shared by the button handler and by the retry after key generation, so each retry
        /// re-reads the text boxes and repeats every check.
        /// </summary>
        private void censimentoClicked()
        {
            response = new APIBaseResponse();

            // When the global connection flag is false, nothing is sent to the printer and only an
            // error dialog appears.
            if (GlobalConst.connectionOpened)
            {
                string fiscalCode = cft_textBox.Text;
                string vatNumber = pIVALab_textBox.Text;
            
                censimento(fiscalCode, vatNumber);
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Connessione alla stampante non disponibile");
            } 
        }

        private void censimento(string fiscalCode, string vatNumber)
        {
            string fiscalUuid = "";

            // The fiscal ID is taken from the xmlResponse of the printer call and is passed on to
            // the old-printer server check and to the server status update after a successful
            // census.
            fiscalUuid = GlobalConst.printer.PerformGetFiscalID().xmlResponse;

            /**
             * get from server date printer factory to see if we have to
             * manage the pre-nov-18-fw printer
             **/
            CensusFunction cfn = new CensusFunction(GlobalConst.printer);
            CensusResponse serverResponse = cfn.getPrinterDateFactory();
            // Both branches end in toCensimento with the same CensusFunction instance; only the
            // old-printer branch adds the server round trip and the DoIT check.
            if (cfn.checkPrinterDateFactoryBeforeNov18(serverResponse))
            {
                /**
                 * manage old printer
                 */
                serverResponse = cfn.callServerPrinterSer(fiscalUuid);
                // Only a non-null response with errorCode 0 reaches the DoIT check. A null
                // response shows err_census_2, and a non-zero code shows err_census_1 together
                // with the server description and code.
                if (serverResponse != null && serverResponse.errorCode == 0)
                {
                    /* check result, DoIT must be set at 1 */
                    if (cfn.checkPrinterDoIT(serverResponse))
                        toCensimento(fiscalUuid, fiscalCode, vatNumber, cfn);
                    else
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore Stampante", Errors.err_census_1);
                }
                else
                {
                    if (serverResponse == null)
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore Stampante", Errors.err_census_2);
                    else
                    {
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore Stampante", Errors.err_census_1, serverResponse.errorDescription, serverResponse.errorCode.ToString());
                    }
                }
            }
            else
                /**
                 * manage standard printer
                 */
                toCensimento(fiscalUuid, fiscalCode, vatNumber, cfn);
        }
        
        /// <summary>
        /// The census runs in DoWork off the UI thread, and its outcome reaches RunWorkerCompleted
        /// through ea.Result. That handler runs on the UI thread, so it can close the wait dialog
        /// and show messages.
        /// </summary>
        private void toCensimento(string fiscalUuid, string fiscalCode, string vatNumber, CensusFunction fnUtil)
        {
            Window mainWindow = Window.GetWindow(this);
            WaitOperation wo = new WaitOperation();

            var worker = new System.ComponentModel.BackgroundWorker();

            worker.DoWork
            += (snd, ea) =>
            {
                AEResponse response = new AEResponse();
                // An exception from the printer call is turned into an AEResponse flagged as a
                // printer error, so the completed handler receives a response object through
                // ea.Result instead of through ea.Error.
                try
                {
                    response = GlobalConst.printer.performRealCensimento(fiscalCode, vatNumber);

                }
                catch (Exception ex)
                {
                    response.resetErrors();
                    response.printerError = true;
                    response.errorCode = "Errore generico";
                    response.errorDescription = ex.Message;
                    UtilityRT.Log.AppLog.LogMessageOnFile("Censimento exception");
                    UtilityRT.Log.AppLog.LogMessageOnFile(ex);
                }
                
                // The server status update is attempted only when the census response has no
                // errors. If that update returns null or a non-zero code, the same response object
                // is marked with printerError and a message.
                if (!response.containsErrors())
                {
                    CensusResponse cfResponse = CensusFunction.updatePrinterStatusSer(fiscalUuid);
                    if (cfResponse == null || cfResponse.errorCode != 0)
                    {
                        response.printerError = true;
                        response.printerErrorMessage = "Errore aggiornamanto stato stampante su server remoto";
                    }
                }

                ea.Result = response;
            };

            worker.RunWorkerCompleted
            += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();
                this.Focus();
                // Set only for HTTP conflict responses whose errorCode parses to 1, 4, 14, 15 or
                // 16. For example, a conflict with code "14" leads to the retry prompt, while a
                // code "abc" fails to parse, stays at -1 and gets the generic failure dialog.
                bool threatAsDuplication = false;
                AEResponse resp = ea.Result as AEResponse;
                if (resp.containsErrors())
                {

                    /*nette [ERROR] error/receiptid:1/New receipt not allowed if total=0/409
                    nette [ERROR] error/receiptid:4/Receipt type is different from the one previous checked/409
                    nette [ERROR] error/receiptid:14/Fiscal Closure has been done before the previous one!/409
                    rch [ERROR] error/receiptid:15/The document type of the requested operation is not permitted at the current FP state/409
                    rch [ERROR] error/receiptid:16/Error sending data: Method 0x08.PrintRecReceipt not authorized/409 */

                    if (resp.httpRespCode == Constants.HTTP_RESPONSE_CONFLICT)
                    {
                        int attemptErrCode = -1;
                        try
                        {
                            attemptErrCode = Int32.Parse(resp.errorCode);
                        }
                        catch (Exception) { }

                        switch (attemptErrCode)
                        {
                            case 1: // New receipt not allowed if total=0
                            case 4: // Receipt type is different from the one previous checked
                            case 14: // Fiscal Closure has been done before the previous one!
                            case 15: // The document type of the requested operation is not permitted at the current FP state
                            case 16: // Error sending data: Method 0x08.PrintRecReceipt not authorized
                                threatAsDuplication = true;
                                break;
                        }
                    }

                    if (threatAsDuplication)
                    {
                        CustomMessageResult askResult = CustomMessage.ShowYesNo(Window.GetWindow(this), "Errore", "E' necessario ripetere la procedura di generazione chiave privata e censimento.\nSi desidera proseguire?");
                        if (askResult == CustomMessageResult.Yes)
                        {
                            // After Yes, key generation runs on the UI thread and then the whole
                            // flow restarts. Answering No ends the attempt without any further
                            // message.
                            GlobalConst.printer.performKeyGeneration();
                            censimentoClicked();
                        }
                    }
                    else
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Censimento Fallito", resp.errorDescription, resp.errorCode);
                }
                else
                    Toast.Show(Window.GetWindow(this), "Censimento eseguito con successo", 3000);

            };

            // The worker is started before the wait dialog is shown; the completed handler closes
            // and disposes that same dialog.
            worker.RunWorkerAsync();
            wo.Show(mainWindow);
        }
    }
}
