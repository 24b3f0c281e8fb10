/*
 * One row of a character table: a Unicode character code and the single byte the printer uses for
 * it. CustomEncoding creates one row per mapped byte and looks rows up by UnicodeValue. Both
 * values can still be changed after construction.
 */
namespace Custom.GarraTo.PrinterCodePages
{
    internal class CodePageItem
    {
		#region Properties

		public int UnicodeValue
        {
            get
            {
                return unicodeValue;
            }
            set
            {
                unicodeValue = value;
            }
        }

        public byte AsciiValue
        {
            get
            {
                return asciiValue;
            }
            set
            {
                asciiValue = value;
            }
        }

        #endregion

        #region Class Methods

        public CodePageItem ( int unicodeVal , byte asciiVal )
        {
            unicodeValue = unicodeVal;
            asciiValue = asciiVal;
        }

        #endregion

        #region Private Members

        private int unicodeValue = 0;
        private byte asciiValue = 0;

        #endregion
    }
}
