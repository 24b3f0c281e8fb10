/*
 * Static helpers for pad-to-width receipt lines, zero-padded numbers, stripping a device
 * response's frame bytes, mapping status codes to labels, hex-to-byte conversion, file I/O, a
 * reachability ping, SHA-256 hashing and check-character validation of 16-character and 11-digit
 * codes. The methods hold no state of their own and are called independently; the only shared
 * state is GlobalLibConst, which is read for the printer width and ping host and written by
 * checkVersioneCorrispettivi. Both code validators rely on IsDummy_PIVA_CF to accept placeholder
 * codes.
 */
namespace UtilityRTLib.Utils
{
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;

    [Obfuscation(Feature = "preserve-identity")]
    public class GeneralFunctions
    {
		public static string fillLineCoupon(string keyAttr, string valueAttr)
		{
			string str = "";

			int len_key = 0;
			int len_value = 0;
			int num_space = 0;

			len_key = keyAttr.Length;
			len_value = valueAttr.Length;
			// The gap is the column count minus both lengths; with 10 columns, ("A", "B") gives
			// "A" plus 8 spaces plus "B". If the gap is zero or negative, no spaces are added and
			// the line can be wider than the printer.
			num_space = GlobalLibConst.printerColumnNumber - len_key - len_value;
			str = keyAttr;

			for (int i = 0; i < num_space; i++)
			{
				str += " ";
			}
			str += valueAttr;
			return str;
		}
		public static string filterResponseCustomProtocol(string response)
		{
			int start_resp_index = 7;			// Salto i 7 byte della risposta
			int cut_n_last_chars = 2;			// Rimuovo gli ultimi 2 byte della risposta(crc)
			int size;							// Variabile di appoggio


			// Drops the first 7 characters and then the last 2, so "ABCDEFG123XY" gives "123".
			// Input shorter than 9 characters makes Substring throw ArgumentOutOfRangeException.
			size = response.Length - start_resp_index;
			string new_response = response.Substring(start_resp_index, size);

			size = new_response.Length - cut_n_last_chars;

			return new_response.Substring(0, size);
			
		}
		public static string getMachineState(int val)
		{
			string strRet = "";

			switch (val)
			{
				case 0:
					{
						strRet = "NON USATO";
						break;
					}
				case 1:
					{
						strRet = "NO RT";
						break;
					}
				case 2:
					{
						strRet = "CENSITO";
						break;
					}
				case 3:
					{
						strRet = "ATTIVATO";
						break;
					}
				case 4:
					{
						strRet = "IN SERVIZIO";
						break;
					}
				case 5:
					{
						strRet = "DISATTIVATO";
						break;
					}
				case 6:
					{
						strRet = "REGRESSO";
						break;
					}
				case 7:
					{
						strRet = "DISMESSO";
						break;
					}

			}
			// Codes outside 0 to 7 fall through the switch and return an empty string.
			return strRet;
		}
		public static string StringFromBit(string bit)
      {
         if (bit == "1") {
            return "[SI]";
         }
         else  if (bit == "0") {
            return "[NO]";
         }
         else {
            return "UNDEFINED";
         }
      }

		public static bool checkConnection()
		{
			bool retVal = false;
			System.Net.NetworkInformation.Ping ping = null;

			try
			{
				ping = new System.Net.NetworkInformation.Ping();
				PingReply reply = ping.Send(GlobalLibConst.googleHost);

				// Only a PingException is caught and leaves the result false; any other exception
				// propagates, though the finally block still disposes the Ping.
				retVal = reply.Status == IPStatus.Success;
			}
			catch (PingException)
			{

			}
			finally
			{
				if (ping != null)
				{
					ping.Dispose();
				}
			}
		
			return retVal;
		}
		public static string getNumberThreeBytes(string val)
		{
			// Mi aspetto risposta tipo 1, 12  oppure 124
			string str = "";

			if (val.Length == 1)
			{
				str = "00" + val;
			}
			else if (val.Length == 2)
			{
				str = "0" + val;
			}
			else if (val.Length == 3)
			{
				str = "" + val;
			}
			// Input of any length other than 1, 2 or 3, including empty, returns an empty string.
			return str;
		}
		public static string getNumberTwoBytes(string val)
		{
			// Mi aspetto risposta tipo 1 oppure 12
			string str = "";

			if (val.Length == 1)
			{
				str = "" + 0 + val;
			}
			else if (val.Length == 2)
			{
				str = "" + val;
			}
			return str;
		}

      public static string getNumberNChars(string val, int nBytes)
		{
			string str = "";
			int lvalue = val.Length;

			// Returns "-1" when val has more than nBytes characters, so the result is never
			// cut. Example: ("7", 3) gives "007", ("123", 3) gives "123", while ("1234", 3) gives "-1".
			if (nBytes - lvalue < 0)
			{
				return "-1";
			}
			for (int i = 0; i < (nBytes - lvalue); i++)
			{
				str += "0";
			}

			return str + val;
		}


		public static byte[] hexToBytes(string hexString)
		{
			int NumberChars = hexString.Length;
			byte[] bytes = new byte[NumberChars / 2];
			for (int i = 0; i < NumberChars; i += 2)
				bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
			return bytes;
		}

		public static byte[] singleHexToBytes(string hexString)
		{
			int NumberChars = hexString.Length;
			byte[] bytes = new byte[NumberChars];

			for (int i = 0; i < NumberChars; i++)
				bytes[i] = Convert.ToByte(hexString.Substring(i, 1), 16);

			return bytes;
		}

		public static byte integerToByte(long val)
		{
			if (val < 128)
			{
				return (byte)val;
			}
			else
			{
				// In the default unchecked context, 200 becomes -56 and then casts back to byte
				// 200.
				return (byte)(val - 256);
			}
		}

		public static int byteToInteger(byte val)
		{
			if (val >= 0)
			{
				return val;
			}
			else
			{
				return val + 256;
			}
		}

		public static bool compareByteArray(byte[] bytes, byte[] bytes_input)
		{
			bool isequal = true;

			if (bytes != null && bytes_input != null)
			{
				if (bytes.Length == bytes_input.Length)
				{
					for (int i = 0; i < bytes.Length; i++)
					{
						if (bytes[i] != bytes_input[i])
						{
							isequal = false;
							break;
						}
					}
				}
				else
				{
					isequal = false;
				}
			}
			else
			{
				// A null on either side, including both null, counts as not equal.
				isequal = false;
			}
			return isequal;
		}

		public static bool writeOnFile(string path, string txt)
		{
			bool retVal = false;

			try
			{
				// The StreamWriter overwrites any existing file, and WriteLine appends a line
				// break after the text.
				using (StreamWriter outputFile = new StreamWriter(path))
				{
					outputFile.WriteLine(txt);
				}
				retVal = true;
			}
			catch (Exception)
			{
				retVal = false;
			}
			return retVal;
		}

		public static string readFromFile(string path)
		{
			StringBuilder builder = new StringBuilder();

			try
			{
				string line;

				using (TextReader tr = new StreamReader(new FileStream(path, FileMode.Open)))
				{
					while ((line = tr.ReadLine()) != null)
					{
						builder.Append(line);

						// Joins lines with CRLF but adds none after the last line; a missing file
						// or read error returns whatever was collected so far, often an empty
						// string.
						if (tr.Peek() != -1)
							builder.Append("\r\n");
					}
				}
			}
			catch (Exception)
			{
				
			}
			return builder.ToString();

		}

		public static bool controllaCF(string cf)
		{
			int s, i, c;
			string cf2;
			int[] dispari = new int[] { 1, 0, 5, 7, 9, 13, 15, 17, 19, 21, 2, 4, 18, 20, 11, 3, 6, 8, 12, 14, 16, 10, 22, 25, 24, 23 };
			
			if (cf.Length == 0)
				return false;
			if (cf.Length != 16)
				return false;
			// A code made only of dots or only of underscores is accepted without any further
			// checks.
			if (IsDummy_PIVA_CF(cf))
				return true;
			cf2 = cf.ToUpper();
			for (i = 0; i < 16; i++)
			{
				c = cf2[i];
				if (c < '0' || c > '9')
					if (c < 'A' || c > 'Z')
						return false;
			}
			
			s = 0;
			// Characters at odd indexes add their digit value, or their letter's position counting
			// from 'A' as 0.
			for (i = 1; i <= 13; i += 2)
			{
				c = cf2[i];
				if (c >= '0' && c <= '9')
				{
					s += (c - '0');
				}
				else
				{
					s += (c - 'A');// ('A' = 0, 'B' = 1, ...)

				}
			}
			for (i = 0; i <= 14; i += 2)
			{
				c = cf2[i];
				if (c >= '0' && c <= '9')
				{
					// A digit at an even index is mapped to the letter at the same offset so that
					// it indexes the lookup table.
					c = c - '0' + 'A';
				}
				s = s +  dispari[c - 'A'];
			}
			// The check character at index 15 must equal the sum modulo 26, taken as a letter
			// counting from 'A'.
			if (s % 26 + 'A' != cf2[15])
				return false;
			return true;
		}

		private static bool IsDummy_PIVA_CF(string pi)
		{
			bool dummy = true;
			int i, l;

			l = pi.Length;
			for (i = 0; i < l; i++)
			{
				if (pi[i] != '.')
				{
					dummy = false;
					break;
				}
			}
			// An empty string would pass as a placeholder, but both callers reject empty input
			// before calling here.
			if (dummy)
				return dummy;

			dummy = true;
			for (i = 0; i < l; i++)
			{
				if (pi[i] != '_')
				{
					dummy = false;
					break;
				}
			}
			return dummy;
		}
		public static bool ControllaPIVA(string pi)
		{
			int i, s, c;
			if (pi.Length == 0)
				return false;
			if (pi.Length != 11)
				return false;
			if (IsDummy_PIVA_CF(pi))
				return true;

			for (i = 0; i < 11; i++)
			{
				if (pi[i] < '0' || pi[i] > '9')
					return false;
			}
			for (i = 0; i < 11; i++)
			{
				if (pi[i] < '0' || pi[i] > '9')
					return false;
			}
			s = 0;
			// Digits at even indexes are added as they are; digits at odd indexes are doubled,
			// minus 9 when over 9, so 7 adds 5.
			for (i = 0; i <= 9; i += 2)
				s += pi[i] - '0';
			for (i = 1; i <= 9; i += 2)
			{
				c = 2 * (pi[i] - '0');
				if (c > 9)
					c = c - 9;
				s += c;
			}
			// The last digit must bring the total to a multiple of 10; for "00000000000" the sum
			// is 0, (10 - 0) % 10 is 0 and the code is accepted.
			if ((10 - s % 10) % 10 != pi[10] - '0')
				return false;
			return true;
		}

		public static byte[] signHash256(Byte[] toHash)
		{

			using (var hashAlgo = SHA256.Create())
			{
				// Plain SHA-256 digest of the input with no key, always 32 bytes.
				byte[] hash = hashAlgo.ComputeHash(toHash);
				return hash;
			}
		}

		public static void checkVersioneCorrispettivi(PrinterApi printer) {
			// Because of short-circuit evaluation, command "1512" is sent only when the printer is
			// connected. The version is set to 7 only on a response of exactly "1"; otherwise the
			// existing value is left unchanged.
			if(printer.isConnected() && printer.sendCommandAndResponse("1512").printerResponse.Equals("1")) {
				GlobalLibConst.versioneCorr = 7;
			}
		}

    }
}
