/*
 * Looks up the settings for a four-digit protocol command code: each entry holds a code, a numeric
 * length, a true/false flag and a timeout. A built-in table is always present. It can be
 * overridden entry by entry from a plain-text file read once, when the class is first used. The
 * static constructor fills both tables before any lookup can run. GetPotocolCommand then searches
 * the file-based table first and the built-in one second, logging each lookup and its outcome.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using Custom.GarraTo.Log;

namespace Custom.GarraTo.ProtocolCommands
{
    public static class ProtocolCommandList
    {
		#region Constants

		private const string COMMANDS_FILE_NAME = "Command.cfg";
        /// <summary>
        /// Timeout tiers passed as the last argument of each built-in entry. Among the built-in
        /// codes, only 2004 uses the 60 tier and only 6414 uses the 300 tier. Codes 2001, 2002,
        /// 2006 and 5005 use the 20 tier, and every other code uses 7.
        /// </summary>
        private const int DEFAULT_RX_TIMEOUT = 7;
        private const int LONG_RX_TIMEOUT = 20;
        private const int ULTRALONG_RX_TIMEOUT = 60;
        private const int VERY_ULTRALONG_RX_TIMEOUT = 300;

        #endregion

        #region Private Members

        /// <summary>
        /// Entries parsed from the configuration file. This stays null when the file is absent or
        /// yields no entry, and GetPotocolCommand checks for that before searching it.
        /// </summary>
        private static ProtocolCommand[] externalList;
        /// <summary>
        /// Built-in fallback table, always set by the static constructor. Its order matters only
        /// for which of two equal codes is found first.
        /// </summary>
        private static ProtocolCommand[] internalList;

        #endregion

        #region Inizialization

        /// <summary>
        /// Runs once, before the first member access. The file is therefore read a single time, and
        /// later edits to it are not seen by this process.
        /// </summary>
        static ProtocolCommandList ()
        {
            internalList = new ProtocolCommand[]
            {
                new ProtocolCommand ( "1001", 10, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1002", 36, true, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1003", 61, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1004", 88, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1005", 32, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1006", 32, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1007", 14, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1008", 10, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1009", 2, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1010", 11, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1011", 2, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1012", 1, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1013", 32, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1015", 40, true, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1104", 8, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1105", 9, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1109", 5, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1209", 6, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1270", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "2001", 1, false, LONG_RX_TIMEOUT ),
                new ProtocolCommand ( "2002", 0, false, LONG_RX_TIMEOUT ),
                new ProtocolCommand ( "2003", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "2004", 0, false, ULTRALONG_RX_TIMEOUT ),
                new ProtocolCommand ( "2005", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "2006", 0, false, LONG_RX_TIMEOUT ),
                new ProtocolCommand ( "2008", 149, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "2102", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "2103", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "2201", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3001", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3002", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3003", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3004", 10, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3005", 10, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3006", 10, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3007", 10, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3008", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3009", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3010", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3011", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3012", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3013", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3014", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3015", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3016", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3017", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3020", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3021", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3022", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3101", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3116", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "4001", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "4002", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "4003", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "4004", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "4005", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "4006", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "4007", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "5001", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "5002", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "5003", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "5004", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "5005", 0, false, LONG_RX_TIMEOUT ),
                new ProtocolCommand ( "6301", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "6302", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "6414", 16, false, VERY_ULTRALONG_RX_TIMEOUT ),
                new ProtocolCommand ( "6415", 16, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "6801", 1, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7001", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7005", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7006", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7007", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7008", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7009", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7102", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7103", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7104", 5, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7400", 2, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7401", 2, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7402", 12, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7403", 123, true, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7404", 3, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7405", 12, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7406", 2, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "8001", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "8002", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "8003", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "8004", 32, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "8005", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "8006", 36, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "8007", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "9007", 32, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1403", 85, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1404", 102, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1405", 29, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1406", 29, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1407", 1, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "1505", 20, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3401", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3501", 0, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3404", 14, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3405", 14, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "3407", 14, false, DEFAULT_RX_TIMEOUT ),
                new ProtocolCommand ( "7108", 1, false, DEFAULT_RX_TIMEOUT )
            };

            // Resolved against the process's working directory at first use, not against the
            // executable's folder. A different working directory means the file is not found and
            // only the built-in table applies.
            string filePath = Path.Combine ( Directory.GetCurrentDirectory () , COMMANDS_FILE_NAME );
            if ( File.Exists ( filePath ) == true )
            {
                string[] fileLines = File.ReadAllLines ( filePath );

                List<ProtocolCommand> externalCollection = new List<ProtocolCommand> ();
                // Each line is parsed on its own. Lines that BuildPotocolCommand rejects come back
                // as null and are dropped, so comments and blank lines need no special handling
                // here.
                for ( int i = 0; i < fileLines.Length; i++ )
                {
                    ProtocolCommand protoCommand = BuildPotocolCommand ( fileLines[i] );
                    if ( protoCommand != null )
                    {
                        externalCollection.Add ( protoCommand );
                    }
                }

                // A file with no usable line leaves externalList null rather than an empty array.
                if ( externalCollection.Count > 0 )
                {
                    externalList = externalCollection.ToArray ();
                }
            }
        }

        /// <summary>
        /// Returns the index of the first space or tab, or the whole length when there is none.
        /// Callers pass a string already trimmed and non-empty, so the result is at least 1.
        /// </summary>
        private static int TokenEnd ( string line )
        {
            int index = line.IndexOfAny ( new char[] { ' ' , '\t' } , 0 );
            return ( index < 0 ) ? line.Length : index;
        }

        /// <summary>
        /// Parses one line of the form "CODE [LENGTH] [true|false] [TIMEOUT]". The three trailing
        /// fields are each optional but must keep this order. For example, "2004 0 false 60" gives
        /// code 2004, length 0, flag false and timeout 60. "1002 true 7" skips the length and sets
        /// the flag and timeout. Fields that are not matched keep whatever the parameterless
        /// constructor sets.
        /// </summary>
        private static ProtocolCommand BuildPotocolCommand ( string txt )
        {
            string line = txt ;
            ProtocolCommand pc = null;

            // Empty lines, lines shorter than four characters and lines beginning with "//" yield
            // null. Leading whitespace is not trimmed, so an indented line fails the digit check
            // below.
            if ( (string.IsNullOrEmpty ( line ) == false )
				&& ( line.StartsWith ( "//" ) == false )
				&& ( line.Length >= 4) )
            {
                pc = new ProtocolCommand ();

                Regex rx = new Regex ( @"^[0-9]+$" );
                // The code is exactly the first four characters and must all be digits. No
                // separator is required after it: "10015" gives code 1001 and a length of 5.
                if ( rx.IsMatch ( line.Substring ( 0 , 4 ) ) == true )
                {
                    pc.Command = line.Substring ( 0 , 4 );
                    line = line.Substring ( 4 );
                    line = line.Trim ( new char[] { ' ' , '\t' } );

                    // The length is read only when the next token is all digits. A digit run too
                    // large for an int makes Convert.ToInt32 throw, and that exception escapes the
                    // static constructor.
                    if ( (string.IsNullOrEmpty ( line ) == false )
                        && ( rx.IsMatch ( line.Substring ( 0 , TokenEnd ( line ) ) ) == true ) )
                    {
                        pc.ResponseLength = Convert.ToInt32 ( line.Substring ( 0 , TokenEnd ( line ) ) );
                        line = line.Substring ( TokenEnd ( line ) );
                        line = line.Trim ( new char[] { ' ' , '\t' } );
                    }

                    // Only "true" or "false", ignoring case, as Convert.ToBoolean accepts. Any
                    // other word, such as "yes", is left in place.
                    rx = new Regex ( @"^(true|false)$" , RegexOptions.IgnoreCase );
                    if ( (string.IsNullOrEmpty ( line ) == false )
                        && ( rx.IsMatch ( line.Substring ( 0 , TokenEnd ( line ) ) ) == true ) )
                    {
                        pc.ResponseOnTimeout = Convert.ToBoolean ( line.Substring ( 0 , TokenEnd ( line ) ) );
                        line = line.Substring ( TokenEnd ( line ) );
                        line = line.Trim ( new char[] { ' ' , '\t' } );
                    }

                    // The timeout must be the whole remainder of the line. Any trailing text
                    // leaves it unset. Because each field is consumed only when it matches, "1002
                    // abc 7" sets neither the length, nor the flag, nor the timeout: "abc" blocks
                    // the rest.
                    rx = new Regex ( @"^[0-9]+$" );
                    if ( ( string.IsNullOrEmpty ( line ) == false ) && ( rx.IsMatch( line) == true ) )
                    {
                        pc.Timeout = Convert.ToInt32 ( line );
                    }
                }
            }

            return pc;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the entry whose code equals cmdText, ignoring letter case, or null when neither
        /// table has it. A file entry overrides a built-in entry with the same code. Codes missing
        /// from the file still resolve from the built-in table.
        /// </summary>
        public static ProtocolCommand GetPotocolCommand ( string cmdText )
        {
			AppLog.LogMessageOnFile ( string.Format ( "GetPotocolCommand({0})" , cmdText ) );

			// The file table is searched first so that its values take precedence.
			if ( ( externalList != null ) && ( externalList.Length > 0 ) )
            {
                for ( int i = 0; i < externalList.Length; i++ )
                {
                    // The first match wins, so a code listed twice in the file resolves to its
                    // earlier line. A null cmdText throws here, or in the loop below when the file
                    // table is null.
                    if ( externalList[i].Command.ToUpper () == cmdText.ToUpper () )
                    {
                        AppLog.LogMessageOnFile ( string.Format ( "Found on EXTERNAL list {0} - Length = {1}; ResponseOnTimeout = {2}; Timeout = {3}" ,
                            externalList[i].Command , externalList[i].ResponseLength , externalList[i].ResponseOnTimeout ,
                            externalList[i].Timeout ) );

                        return externalList[i];
                    }
                }
            }

            // Reached when there is no file table or it lacks the code.
            for ( int i = 0; i < internalList.Length; i++ )
            {
                if ( internalList[i].Command.ToUpper () == cmdText.ToUpper () )
                {
					AppLog.LogMessageOnFile ( string.Format ( "Found on INTERNAL list {0} - Length = {1}; ResponseOnTimeout = {2}; Timeout = {3}" ,
                        internalList[i].Command , internalList[i].ResponseLength , internalList[i].ResponseOnTimeout ,
                        internalList[i].Timeout ) );

                    // The array element itself is returned, not a copy, so changing its fields
                    // alters what every later lookup of the same code sees.
                    return internalList[i];
                }
            }

            // Logged so that an unknown code can be told apart from a found one in the log file.
            AppLog.LogMessageOnFile ( "NO COMMAND FOUND!" );
            return null;
        }

        #endregion
    }
}
