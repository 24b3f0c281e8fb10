/*
 * Page of printer utility actions: each button handler sends one request to the shared printer
 * object in GlobalConst and reports success with a three-second toast or failure with the error
 * dialog. The fiscalization, status, folder and journal handlers first check
 * GlobalConst.connectionOpened and do nothing else when it is false, while the date/time, firmware
 * and set-date handlers call the printer without that check. The date text box is refilled with
 * the current time on construction and whenever the page becomes visible, and ImpostaData_Click
 * parses that same text to set the printer clock. Changing the electronic journal needs two yes/no
 * confirmations before the command is sent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UtilityRTLib;
using UtilityRTLib.Utils;
using UtilityRT.Message;
using System.IO.Compression;
using System.Xml.Schema;
using System.Xml.XPath;

using UtilityRT.Utils;
using UtilityRTLib.ResponseApi;
using System.Globalization;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Interaction logic for UtilitaPage.xaml
    /// </summary>
    public partial class UtilitaPage : Page
    {

        APIBaseResponse response;
        /// <summary>
        /// Shared by the three read handlers and overwritten on every call, so it only ever holds
        /// the latest reply.
        /// </summary>
        APIReadResponse responseRead;

        /// <summary>
        /// Holds the moment of the last setDate call as ten digits: two each for day, month, year,
        /// hour and minute.
        /// </summary>
        String Now;

        public UtilitaPage()
        {
            InitializeComponent();
            setDate();
        }

        private void setDate()
        {
            // The dd/MM/yyyy HH:mm pattern must match the one ImpostaData_Click parses with
            // ParseExact, or setting the date throws.
            dataUtilitaEdit.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            Now = DateTime.Now.ToString("ddMMyyHHmm");
        }
        
        private void SetPrinterParameters_Click(object sender, RoutedEventArgs e)
        {
            PrinterSettingsWindow win = new PrinterSettingsWindow(Window.GetWindow(this));
            win.ShowDialog();
        }

        private void Fiscalizza_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.connectionOpened)
            {
                AEResponse fiscalizzaResponse = new AEResponse();
                fiscalizzaResponse = GlobalConst.printer.PerformPrinterFiscalization();

                if (fiscalizzaResponse.containsErrors())
                {
                    // The detail text joins the error description with the failing command; the
                    // error code goes in the code field.
                    CustomMessage.Show(Window.GetWindow(this),
                    CustomMessage.ERROR,
                    "Errore",
                    "Fiscalizzazione Fallita",
                    fiscalizzaResponse.errorDescription + "\nComando: " + fiscalizzaResponse.printerErrorCommand,
                    fiscalizzaResponse.errorCode);
                }
                else
                {
                    Toast.Show(Window.GetWindow(this), "Fiscalizzazione eseguita con successo.", 3000);
                }
            }
        }
        private void StatoStampante_Click(object sender, RoutedEventArgs e)
        {
            // When the connection is not open, this freshly constructed response is what
            // containsErrors checks.
            AEResponse response = new AEResponse();
            if (GlobalConst.connectionOpened)
            {
                response = GlobalConst.printer.performGetRTStatus(true);
            }
            // Only errors give feedback; a successful status read shows nothing.
            if(response.containsErrors())
            CustomMessage.Show(Window.GetWindow(this),
                    CustomMessage.ERROR,
                    "Errore",
                    "Errore Stampante",
                    response.printerErrorMessage,
                    response.errorCode);
        }

        private void DataOraStampante_Click(object sender, RoutedEventArgs e)
        {
            responseRead = new APIReadResponse();
            responseRead = GlobalConst.printer.sendCommandAndResponse(CommandList.CMD_RICHIESTA_DATA_E_ORA);
            if (responseRead.errorCode == 0)
            {
                // Reads the first ten characters as five two-digit pairs, so a reply starting
                // 1112131415 becomes 11/12/13 14:15; a reply shorter than ten characters makes
                // Substring throw.
                String time = responseRead.printerResponse.Substring(0, 2) + "/"
                    + responseRead.printerResponse.Substring(2, 2) + "/"
                    + responseRead.printerResponse.Substring(4, 2) + " " 
                    + responseRead.printerResponse.Substring(6, 2) + ":"
                    + responseRead.printerResponse.Substring(8, 2);

                Toast.Show(Window.GetWindow(this), time, 3000);
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this),
                        CustomMessage.ERROR,
                        "Errore",
                        "Errore Stampante",
                        responseRead.errorDesc,
                        responseRead.errorCode.ToString());
            }
        }
        private void VersioneFirmware_Click(object sender, RoutedEventArgs e)
        {
            responseRead = new APIReadResponse();
            responseRead = GlobalConst.printer.sendCommandAndResponse(CommandList.CMD_FIRMWARE_VERSION);
            if (responseRead.errorCode == 0)
            {
                // Drops the first seven characters of the reply and shows the rest as the version
                // text.
                String version = responseRead.printerResponse.Substring(7);
                Toast.Show(Window.GetWindow(this), version, 3000);
            }
            else
                CustomMessage.Show(Window.GetWindow(this),
                        CustomMessage.ERROR,
                        "Errore",
                        "Errore stampante",
                        responseRead.errorDesc,
                        responseRead.errorCode.ToString());
        }
        private void ImpostaData_Click(object sender, RoutedEventArgs e)
        {
        	// Throws FormatException if the user edited the text away from dd/MM/yyyy HH:mm; no
        	// catch is present here.
        	DateTime newDate = DateTime.ParseExact(dataUtilitaEdit.Text, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
            
        	// The command is the set prefix followed by ten digits in ddMMyyHHmm order.
        	String ora = CommandList.CMD_SET_DATA_E_ORA + newDate.ToString("ddMMyyHHmm");
            responseRead = new APIReadResponse();
            responseRead = GlobalConst.printer.sendCommandAndResponse(ora);

            // An ERR reply overrides the error code with the number after its first three
            // characters, so ERR12 gives code 12; Int32.Parse throws if that remainder is not
            // numeric.
            if (responseRead.printerResponse.Contains("ERR"))
            {
                responseRead.errorCode = Int32.Parse(responseRead.printerResponse.Substring(3));
                responseRead.errorDesc = Errors.getErrorDesc(responseRead.errorCode);
            }

            // Success is judged after the possible override, so an ERR reply is reported even if
            // the call returned code 0.
            if (responseRead.errorCode == 0)
                Toast.Show(Window.GetWindow(this), "Data Impostata Correttamente: " + dataUtilitaEdit.Text, 3000);
            else
                CustomMessage.Show(Window.GetWindow(this),
                    CustomMessage.ERROR,
                    "Errore",
                    "Errore stampante",
                    responseRead.errorDesc,
                    responseRead.errorCode.ToString());
        }
        private void RestoreEJFolders(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.connectionOpened)
            {
                AEResponse initEjDirResponse = new AEResponse();
                initEjDirResponse = GlobalConst.printer.PerformInitEJDir();
                if (initEjDirResponse.containsErrors())
                {
                    // Unlike the fiscalization handler, the code field here shows the failing
                    // command rather than an error code.
                    CustomMessage.Show(Window.GetWindow(this),
                    CustomMessage.ERROR,
                    "Errore",
                    "Errore Stampante",
                    initEjDirResponse.printerErrorMessage,
                    initEjDirResponse.printerErrorCommand);
                }
                else
                {
                    Toast.Show(Window.GetWindow(this), "Cartelle Ripristinate correttamente", 3000);
                }
            }
        }

        private void ChangeEJ(object sender, RoutedEventArgs e)
        {
            // A No at either prompt stops the change; only two Yes answers reach toKeyNewEJ.
            if (CustomMessage.ShowYesNo(Window.GetWindow(this), "Attenzione", "Sei sicuro di voler cambiare il giornale di fondo elettronico?") == CustomMessageResult.Yes)
            {
                if (CustomMessage.ShowYesNo(Window.GetWindow(this), "Attenzione", "Inserisci il nuovo giornale e conferma") == CustomMessageResult.Yes)
                {
                    toKeyNewEJ();
                }
            }
        }

        private void toKeyNewEJ()
        {
            if (GlobalConst.connectionOpened)
            {
                AEResponse newEjResponse = new AEResponse();
                newEjResponse = GlobalConst.printer.PerformNewEJ();
                if (newEjResponse.containsErrors())
                {
                    CustomMessage.Show(Window.GetWindow(this),
                        CustomMessage.ERROR,
                        "Errore",
                        "Errore Stampante",
                        newEjResponse.printerErrorMessage,
                        newEjResponse.printerErrorCommand);
                }
                else
                {
                    Toast.Show(Window.GetWindow(this), "Cambio giornale avvenuto con successo", 3000);
                }
            }
        }

        /// <summary>
        /// Refreshing on each show keeps the date box at the current time, so the set-date button
        /// sends the present moment unless edited.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                setDate();
            }
        }
    }
}
