/*
 * Shows the serial settings used for the printer and reconnects on OK. InitFields fills the port
 * list from the ports present on the machine, preselects the port saved in the app settings and
 * mirrors the fixed GlobalConst line parameters into the other controls. Ok_Click saves only the
 * chosen port, closes the shared GlobalConst.printer connection and reopens it with that port and
 * the GlobalConst parameters, keeping GlobalConst.connectionOpened in step with the outcome.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using UtilityRT.Message;
using UtilityRT.Utils;
using UtilityRTLib;

namespace UtilityRT
{
    /// <summary>
    /// Interaction logic for PrinterSettingsWindow.xaml
    /// </summary>
    public partial class PrinterSettingsWindow : Window
    {
        public PrinterSettingsWindow(Window Owner)
        {
            this.Owner = Owner;
            InitializeComponent();
            // Needs the controls created by InitializeComponent, so it must come after it.
            InitFields();
        }

        /** INIT FIELDS */
        public void InitFields()
        {
            // Name of the port saved by an earlier OK, compared below with the ports found now.
            string selectedPort = GlobalConf.ReadCustomAppSettings(GlobalConf.NODE_SETTINGS_DEFAULT_COMNAME);

            string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
            if (portNames != null && portNames.Length > 0)
            {
                int serialPortIndex = -1;
                for (int i = 0; i < portNames.Length; i++)
                {
                    comboSerialPortName.Items.Add(portNames[i]);
                    // Trimmed, case-insensitive match: a saved " com3" selects a found "COM3".
                    // Items are appended in array order, so i is also the combo index while the
                    // combo starts empty.
                    if (portNames[i].Trim().ToUpper().Equals(selectedPort.Trim().ToUpper()))
                        serialPortIndex = i;
                }

                // When the saved port is not among the ports found, nothing is preselected, and OK
                // does nothing until one is chosen.
                if (serialPortIndex != -1)
                    comboSerialPortName.SelectedIndex = serialPortIndex;
            }


            comboSerialBaud.SelectedValue = GlobalConst.baudRate;
            comboSerialDatabit.SelectedValue = GlobalConst.dataBits;

            // Each branch writes the enum member's own name, e.g. StopBits.One becomes "One", so
            // the combo must hold those names as its values.
            if (GlobalConst.stopBits == System.IO.Ports.StopBits.None)
                comboSerialStopbit.SelectedValue = "None";
            else if (GlobalConst.stopBits == System.IO.Ports.StopBits.One)
                comboSerialStopbit.SelectedValue = "One";
            else if (GlobalConst.stopBits == System.IO.Ports.StopBits.Two)
                comboSerialStopbit.SelectedValue = "Two";
            else if (GlobalConst.stopBits == System.IO.Ports.StopBits.OnePointFive)
                comboSerialStopbit.SelectedValue = "OnePointFive";


            if (GlobalConst.parity == System.IO.Ports.Parity.Even)
                comboSerialParity.SelectedValue = "Even";
            else if (GlobalConst.parity == System.IO.Ports.Parity.Mark)
                comboSerialParity.SelectedValue = "Mark";
            else if (GlobalConst.parity == System.IO.Ports.Parity.None)
                comboSerialParity.SelectedValue = "None";
            else if (GlobalConst.parity == System.IO.Ports.Parity.Odd)
                comboSerialParity.SelectedValue = "Odd";
            else if (GlobalConst.parity == System.IO.Ports.Parity.Space)
                comboSerialParity.SelectedValue = "Space";

            if (GlobalConst.handshake == System.IO.Ports.Handshake.None)
                comboSerialHandshake.SelectedValue = "None";
            else if (GlobalConst.handshake == System.IO.Ports.Handshake.RequestToSend)
                comboSerialHandshake.SelectedValue = "RequestToSend";
            else if (GlobalConst.handshake == System.IO.Ports.Handshake.RequestToSendXOnXOff)
                comboSerialHandshake.SelectedValue = "RequestToSendXOnXOff";
            else if (GlobalConst.handshake == System.IO.Ports.Handshake.XOnXOff)
                comboSerialHandshake.SelectedValue = "XOnXOff";

            if (GlobalConst.dtr == true)
                comboSerialDtr.IsChecked = true;
            else
                comboSerialDtr.IsChecked = false;

            if (GlobalConst.rts == true)
                comboSerialRts.IsChecked = true;
            else
                comboSerialRts.IsChecked = false;
        }

        /** OK BUTTON CLICK */
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            string port = "";
            try
            {
                // Only the port chosen here affects the connection.
                port = comboSerialPortName.SelectedIndex != -1 ? comboSerialPortName.SelectedItem.ToString() : "";
            }
            catch (Exception ex)
            {
            }

            // With no port selected the method does nothing more and the window stays open.
            if (!String.IsNullOrEmpty(port))
            {
                GlobalConf.UpdateCustomAppSettings(GlobalConf.NODE_SETTINGS_DEFAULT_COMNAME, port);

                /** riapre la connessione */
                GlobalConst.printer.CloseConnection();
                // Cleared before reopening, so a failed open leaves the flag false.
                GlobalConst.connectionOpened = false;
                PrinterMessage connectMsg = GlobalConst.printer.OpenConnection(GlobalConst.baudRate, GlobalConst.dataBits, GlobalConst.stopBits, GlobalConst.parity, port, GlobalConst.handshake, GlobalConst.dtr, GlobalConst.rts);
                if (connectMsg.errorCode != 0)
                {
                    // Returning keeps the window open so the operator can pick another port; the
                    // new port is already saved at this point.
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore di connessione", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
                    return;
                }
                else
                    GlobalConst.connectionOpened = true;

                this.Close();
            }
        }

        /** CANCEL BUTTON CLICK */
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
