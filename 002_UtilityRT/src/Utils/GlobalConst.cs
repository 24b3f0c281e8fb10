/*
 * Holds application-wide mutable statics that the pages read and write directly. These are the
 * user data and export folders under the Personal special folder, one shared printer API instance,
 * default serial port settings, file paths and names on the device side, and hex colour strings
 * that pages parse with ColorConverter.
 */
using System;
using UtilityRTLib;
using System.IO.Ports;

namespace UtilityRT.Utils
{
    public class GlobalConst
    {
        static public string passwordMenuTecnico = "CHANGE_ME";
        static public bool connectionOpened = false;
        static public string USER_DATA_FILES = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "UtilityRT");
        static public string USER_EXPORT_FILES = System.IO.Path.Combine(USER_DATA_FILES, "Export");

        static public bool fwModelVersionForceCkeck = true;
        /// <summary>
        /// Created once when the type is first used and shared by every page, so connection state
        /// is global across the UI.
        /// </summary>
        static public PrinterApi printer = new PrinterApi();

        /// <summary>
        /// The defaults describe 57600 baud, 8 data bits, no parity, one stop bit and no handshake,
        /// on COM5 with DTR and RTS off.
        /// </summary>
        static public int baudRate = 57600;
        static public int dataBits = 8;
        static public StopBits stopBits = StopBits.One;
        static public Parity parity = Parity.None;
        static public Handshake handshake = Handshake.None;
        static public string portName = "COM5";
        static public bool dtr = false;
        static public bool rts = false;

        static public Boolean isLotteryFW = false;

        /// <summary>
        /// In this regular string literal each "\\\\" yields two backslash characters, so the
        /// stored value contains doubled backslashes.
        /// </summary>
        static public string BASE_PATH = "mmc:0:\\\\XML\\\\";
        static public string FILENAME_XML_MF = "MemoriaRiepilogo.xml";
        static public string FILENAME_XML_EJ = "MemoriaDettaglio.xml";

        public GlobalConst()
        {
        }

        static public string whiteColor = "#FFFFFF";
        static public string blackColor = "#000000";
        static public string panelColor = "#EDF5F9";
        /// <summary>
        /// This is the only eight-digit ARGB value (alpha FF). The others are six-digit RGB, and
        /// ColorConverter accepts both forms.
        /// </summary>
        static public string blueCustomColor = "#FF1D70B7";
        static public string darkGreyCustomColor = "#575756";
        static public string customGrey = "#989898";
        static public string alternativeGreyCustomColor = "#CBCBCB";
        static public string lightGreyCustomColor = "#EFEEEE";
    }
}
