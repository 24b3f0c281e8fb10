using System.Collections.Generic;
using System.Text;

namespace Custom.GarraTo.PrinterCodePages
{
    /// <summary>
    /// Control bytes of the printer protocol, as received.
    /// </summary>
    internal enum RXPROTOCOLCODES
    {
        STX = 0x02,
        ETX = 0x03,
        ACK = 0x06,
        NACK = 0x15
    }

    /// <summary>
    /// One byte per character, from the table of the EncodingTypeEnum chosen at open. Shared by
    /// every GarraTo instance; Standard until the first open.
    /// </summary>
    internal static class CustomEncoding
    {
        /// <summary>
        /// The current table's rows by Unicode value.
        /// </summary>
        private static Dictionary<int, CodePageItem> codePage;

        static CustomEncoding()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            InitializeCustomEncoding(EncodingTypeEnum.Standard);
        }

        /// <summary>
        /// Builds the table of the given encoding: Standard and the user defined CP9999 are
        /// ISO-8859-1 (byte = character code), EstEurope is ISO-8859-2, the CP members their code
        /// page.
        /// </summary>
        internal static void InitializeCustomEncoding(EncodingTypeEnum encodingType)
        {
            int codePageNumber;
            switch (encodingType)
            {
                case EncodingTypeEnum.EstEurope:
                    codePageNumber = 28592;
                    break;
                case EncodingTypeEnum.CP866:
                case EncodingTypeEnum.CP1250:
                case EncodingTypeEnum.CP1252:
                case EncodingTypeEnum.CP1253:
                    codePageNumber = (int)encodingType;
                    break;
                default:
                    codePageNumber = 28591;
                    break;
            }
            Encoding encoding = Encoding.GetEncoding(codePageNumber);
            Dictionary<int, CodePageItem> table = new Dictionary<int, CodePageItem>();
            for (int b = 0; b < 256; b++)
            {
                char c = encoding.GetChars(new byte[] { (byte)b })[0];
                if (c != '\uFFFD' && !table.ContainsKey(c))
                    table[c] = new CodePageItem(c, (byte)b);
            }
            codePage = table;
        }

        /// <summary>
        /// Byte of a character in the current table; '?' for a character the table lacks.
        /// </summary>
        internal static byte GetByteFromChar(char c)
        {
            CodePageItem item;
            return codePage.TryGetValue(c, out item) ? item.AsciiValue : (byte)'?';
        }

        internal static byte[] GetBytesFromString(string text)
        {
            byte[] result = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                result[i] = GetByteFromChar(text[i]);
            }
            return result;
        }

        /// <summary>
        /// Received bytes are kept as they are: replies are not decoded (see CEFRead).
        /// </summary>
        internal static int GetIntFromByte(int value)
        {
            return value;
        }
    }
}
