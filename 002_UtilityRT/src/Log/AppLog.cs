/*
 * Appends timestamped lines to a text log in the Log folder under the user data path and keeps at
 * most one older copy. The static constructor creates the folder before first use. Each write adds
 * the timestamp, rotates the file once it reaches 1 MiB, and then appends in UTF-16. File errors
 * during a write are swallowed.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using UtilityRTLib.Utils;

namespace UtilityRT.Log
{
    class AppLog
    {
        private const string LOG_FILENAME = "UtilityRT_Log";
        private const string LOG_FILEEXT = ".txt";
        static public string LogPath = GlobalLibConst.USER_DATA_FILES + @"\Log\";
        static string fileName = LogPath + LOG_FILENAME + LOG_FILEEXT;
        static string fileNameOLD = LogPath + LOG_FILENAME + "_OLD"+ LOG_FILEEXT;

        static AppLog()
        {
            try
            {
                // Make sure the Log directory exists
                var di = new DirectoryInfo(LogPath);
                if (!di.Exists)
                    di.Create();
            }
            catch (IOException) { } catch (Exception) { }
        }

        static public void LogMessageOnFile(string message, params object[] args)
        {
            // Formats first and then hands the text to the single-string overload, which adds the
            // timestamp. A format string with bad braces or too few args throws FormatException
            // here, because this call is outside any try.
            LogMessageOnFile(string.Format(message, args));
        }
        static public void LogMessageOnFile(string message)
        {
            message = string.Format("{0} -> {1}{2}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fffff"), message, Environment.NewLine);
            try
            {
                // Make sure the error file doesn't grow too much
                if (File.Exists(fileName) && new FileInfo(fileName).Length >= (1*1024*1024))
                {
                    // File.Move fails if the target already exists, so the old copy is deleted
                    // first. For example, a 1,048,576-byte log becomes UtilityRT_Log_OLD.txt and
                    // an empty log takes its place.
                    if(File.Exists(fileNameOLD)) { File.Delete(fileNameOLD); }
                    File.Move(fileName, fileNameOLD);
                    File.Create(fileName).Dispose();
                }
                using (var writer = new StreamWriter(fileName, true, Encoding.Unicode))
                {
                    writer.Write(message);
                }
            }
            catch (IOException) { } catch (Exception) { }
        }

        static public void LogMessageOnFile(Exception exc)
        {
            LogMessageOnFile(" ***** EXCEPTION ***** "+exc.Message);
        }
    }
}
