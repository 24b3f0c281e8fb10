/*
 * Appends timestamped lines to a UTF-16 log file under the user data folder and keeps at most one
 * rotated copy beside it. On first use of the class, the static constructor builds both file paths
 * and creates the folder. Every public overload ends in the single-string LogMessageOnFile, which
 * rotates the file once it reaches 1 MiB and then appends. I/O failures are caught and dropped, so
 * a failed write loses the line silently.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using UtilityRTLib.Utils;
using System.Diagnostics.CodeAnalysis;

namespace UtilityRTLib.Log
{
  [Obfuscation(Feature = "preserve-identity")]
  internal class AppLog
  {
    private const string LOG_FILENAME = "UtilityRTLib_Log";
    private const string LOG_FILEEXT = ".txt";
    public static string LogPath;
    private static string fileName;
    private static string fileNameOLD;

    /// <summary>
    /// If creating the folder fails, the error is ignored here; later writes then fail inside their
    /// own catch blocks.
    /// </summary>
    static AppLog()
    {
      
      LogPath = GlobalLibConst.USER_DATA_FILES + "\\Log\\";
      fileName = LogPath + LOG_FILENAME + LOG_FILEEXT;
      fileNameOLD = LogPath + LOG_FILENAME + "_OLD" + LOG_FILEEXT;
      try
      {
        DirectoryInfo directoryInfo = new DirectoryInfo(AppLog.LogPath);
        if (directoryInfo.Exists)
          return;
        directoryInfo.Create();
      }
      catch (IOException ex)
      {
      }
      catch (Exception ex)
      {
      }
    }

    public static void LogMessageOnFile(string message, params object[] args)
    {
      // A mismatch between the format string and args throws FormatException here, before the try
      // in the overload it calls, so this one exception does reach the caller.
      AppLog.LogMessageOnFile(string.Format(message, args));
    }

    public static void LogMessageOnFile(string message)
    {
      message = string.Format("{0} -> {1}{2}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fffff"), message, Environment.NewLine);
      try
      {
        // A log of 1,048,576 bytes or more becomes the _OLD file, replacing any earlier one, and a
        // new empty log is started. For example, a 1,048,600-byte log is rotated before the next
        // line is written.
        if (File.Exists(AppLog.fileName) && new FileInfo(AppLog.fileName).Length >= 1048576L)
        {
          if (File.Exists(AppLog.fileNameOLD))
            File.Delete(AppLog.fileNameOLD);
          File.Move(AppLog.fileName, AppLog.fileNameOLD);
          File.Create(AppLog.fileName).Close();
        }
        using (StreamWriter streamWriter = new StreamWriter(AppLog.fileName, true, Encoding.Unicode))
          streamWriter.Write(message);
      }
      catch (IOException ex)
      {
      }
      catch (Exception ex)
      {
      }
    }

    public static void LogMessageOnFile(Exception exc)
    {
      AppLog.LogMessageOnFile(" ***** EXCEPTION ***** " + exc.Message + " " + exc.Data + " " + exc.ToString());
    }
  }
}
