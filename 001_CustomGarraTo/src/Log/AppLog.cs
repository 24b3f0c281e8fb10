using System;
using System.IO;
using System.Text;
using Custom.GarraTo.Enums;

namespace Custom.GarraTo.Log
{
    /// <summary>
    /// Log file of the link library, in a folder of its own. Nothing is written while LogLevel is
    /// None, and no call ever throws.
    /// </summary>
    internal static class AppLog
    {
        private const string LOG_FILENAME = "CustomGarraTo_Log";
        private const string LOG_FILEEXT = ".txt";
        public static string LogPath;
        private static string fileName;
        private static string fileNameOLD;

        /// <summary>
        /// Shared by every GarraTo instance; None (the default) writes nothing.
        /// </summary>
        public static LogLevelEnum LogLevel { get; set; }

        static AppLog()
        {
            try
            {
                LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CustomGarraTo", "Log");
                fileName = Path.Combine(LogPath, LOG_FILENAME + LOG_FILEEXT);
                fileNameOLD = Path.Combine(LogPath, LOG_FILENAME + "_OLD" + LOG_FILEEXT);
            }
            catch (Exception ex)
            {
            }
        }

        public static void LogMessageOnFile(string message)
        {
            if (LogLevel == LogLevelEnum.None)
                return;
            try
            {
                message = string.Format("{0} -> {1}{2}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fffff"), message, Environment.NewLine);
                Directory.CreateDirectory(LogPath);
                // At 1 MiB the current log replaces the previous OLD file.
                if (File.Exists(fileName) && new FileInfo(fileName).Length >= 1048576L)
                {
                    if (File.Exists(fileNameOLD))
                        File.Delete(fileNameOLD);
                    File.Move(fileName, fileNameOLD);
                }
                using (StreamWriter streamWriter = new StreamWriter(fileName, true, Encoding.Unicode))
                    streamWriter.Write(message);
            }
            catch (Exception ex)
            {
            }
        }

        public static void LogMessageOnFile(Exception exc)
        {
            if (exc == null)
                return;
            LogMessageOnFile(" ***** EXCEPTION ***** " + exc.Message + " " + exc.ToString());
        }
    }
}
