/*
 * Tells ComUSB.ReadData how to wait for one command's reply. Timeout is in seconds; it is
 * multiplied by 1000 and raised to at least 8000 ms. ResponseLength is the number of bytes
 * expected after an ACK in the Standard and Cashlogy protocols. ResponseOnTimeout lets such a
 * reply end after a pause and stops a short reply from being an error.
 * ProtocolCommandList.GetPotocolCommand returns an entry by command code. The byte constants have
 * the same values as RXPROTOCOLCODES.
 */
namespace Custom.GarraTo.ProtocolCommands
{
    public class ProtocolCommand
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte ACK = 0x06;
        public const byte NACK = 0x15;

        private string command = null;
        private int responseLength = 0;
        private bool responseOnTimeout = false;
        private int timeout = 0;

        #region Constructors

        public ProtocolCommand ()
        {
            // With an empty command and zeros, a reply read with this entry gets the 8000 ms floor
            // and no bytes expected after ACK.
            this.command = string.Empty;
            this.responseLength = 0;
            this.responseOnTimeout = false;
            this.timeout = 0;
        }

        public ProtocolCommand ( string cmd, int respLength, bool respOnTOut, int tOut )
        {
            this.command = cmd;
            this.responseLength = respLength;
            this.responseOnTimeout = respOnTOut;
            this.timeout = tOut;
        }

        #endregion

        #region Properties

        public string Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }
        public int ResponseLength
        {
            get
            {
                return responseLength;
            }
            set
            {
                responseLength = value;
            }
        }
        public bool ResponseOnTimeout
        {
            get
            {
                return responseOnTimeout;
            }
            set
            {
                responseOnTimeout = value;
            }
        }
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        #endregion
    }
}
