/*
 * Shows and toggles the printer's rounding setting through the shared printer connection. When the
 * handler fires, the page reads the current state from the printer. The button then sends a set
 * command with the opposite state. The arrActive flag and the button label must stay in step,
 * because the next command is built from the flag alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using UtilityRT.Message;
using UtilityRT.Utils;
using UtilityRTLib;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Interaction logic for arrotondamentopage.xaml
    /// </summary>
    /// 
    public partial class ArrotondamentoPage : Page
    {
        /// <summary>
        /// Starts as true, so if the printer is not connected or gives a short reply, the first
        /// click tries to switch rounding off.
        /// </summary>
        private bool arrActive = true;
        public ArrotondamentoPage()
        {
            InitializeComponent();
        }

        private void openPage(object o, DependencyPropertyChangedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                string res = GlobalConst.printer.sendCommandAndResponse("60000053").printerResponse;
                // A reply of at least eight characters is needed before the state character at
                // index 7 can be read. Shorter replies leave the label and the flag unchanged.
                if(res.Length > 7)
                {
                    if (res.Substring(7, 1).Equals("1"))
                    {
                        // The label names the action the button will perform, so an active state
                        // shows the word for switching it off.
                        this.txtArrotondamento.Text = "DISATTIVA";
                        arrActive = true;
                    }
                    else
                    {
                        this.txtArrotondamento.Text = "ATTIVA";
                        arrActive = false;
                    }
                }
                
            }
        }

        private void ChangeArrotondamento(object sender, RoutedEventArgs e)
        {
            // The last digit is the requested new state. For example, an active flag gives
            // "600000530010" and an inactive one gives "600000531".
            string commandSetArrMode = "60000053001";
            if (arrActive)
                commandSetArrMode = commandSetArrMode + "0";
            else
                commandSetArrMode = commandSetArrMode + "1";
            // When the printer is not connected, the click does nothing and shows no message.
            if (GlobalConst.printer.isConnected())
            {
                var responseEAC = GlobalConst.printer.sendCommandAndResponse(commandSetArrMode);
                // The flag and the label are updated only on success.
                if(responseEAC.printerResponse.Contains("ERR"))
                {
                    // The description is replaced with the command code before the dialog shows it
                    // together with the numeric error code.
                    responseEAC.errorDesc = "60000053";
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore Stampante", responseEAC.errorDesc, responseEAC.errorCode.ToString());
                }
                else
                {
                    arrActive = !arrActive;
                    Toast.Show(Window.GetWindow(this), "Arrotondamento " + ((arrActive) ? "Attivato" : "Disattivato"), 3000);
                    this.txtArrotondamento.Text = ((arrActive) ? "DISATTIVA" : "ATTIVA");
                }
            }
            
        }
    }
}
