/*
 * Runs a printer's fiscal closure and its firmware updates. initZSplash may first check the
 * firmware version, then runs the closure through doZWork and PerformZ, and finally hands leftover
 * lottery receipts to a LotterySplash. PerformZ calls performCorrispettivi, contacts the remote
 * control server, downloads firmware the server queued into RemoteControlSettings.DownDir and
 * records each action's status in SQLite. PerformFwLocalUpdate later installs such a download,
 * while PerformFwUpdate installs a file from a given path. Both installers share one sequence:
 * verify the signature, strip the header, checksum, send 50-byte blocks, close, load, poll for a
 * version reply, then report a technical activity.
 */
using System;
using UtilityRTLib;
using UtilityRTLib.Dao;
using UtilityRTLib.Db;
using UtilityRTLib.Enum;
using UtilityRTLib.RemoteControl;
using UtilityRTLib.Utils;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using System.Reflection;

namespace UtilityRTLib
{
  [Obfuscation(Feature = "preserve-identity")]
  public class ZSplash {
    private PrinterApi printer;
    /// <summary>
    /// Only 0 makes doZWork run the closure; any other value yields a default AEResponse.
    /// </summary>
    private int actionType;
    private int closureType;
    private EnvironmentEnum environment;
    private bool technicalMenuActive;
    private bool esercenteMenuReport;
    /// <summary>
    /// Set by initZSplash to whether the SQLite database existed at entry. When it is false and the
    /// forced version check is on, a certificate restore runs before the closure.
    /// </summary>
    public bool dbPresentOnCreate;
    /// <summary>
    /// Filled by PerformFwLocalUpdate with the downloaded action it installs, and returned by
    /// getRemoteControlActionData. It is null until that method reaches an existing action.
    /// </summary>
    private RemoteControlUpdateAction actionData;

    public ZSplash(PrinterApi prn, int actType, int clsType, EnvironmentEnum env) {
      this.printer = prn;
      this.actionType = actType;
      this.closureType = clsType;
      this.environment = env;
    }

    /// <summary>
    /// Runs the daily closure, optionally gated on a readable firmware version, then flushes any
    /// pending or temporarily written lottery receipts, and with "send after the closure" on also
    /// the printer's new ones. Returns the closure result, not the lottery
    /// send result.
    /// </summary>
    public AEResponse initZSplash() {
      AEResponse ar = new AEResponse();
      // Recorded before this method creates any DBSqliteManager, so it reflects the state at
      // entry.
      dbPresentOnCreate = DBSqliteManager.dataBaseIsAlreadyPresent();
      // With the forced check on, the closure runs only if the printer answered the version
      // request; otherwise the version response itself is returned and the lottery step is skipped
      // too.
      if (GlobalLibConst.fwModelVersionForceCkeck) {
        ar = PerformDoProtocolCommand(1);
        bool version_detected = false;
        string version = "***";
        try {
          // A reply without a space makes tokens[1] throw, and a null xmlResponse throws on Split.
          // Either exception lands in the empty catch and leaves version_detected false; for
          // example, a reply of "ABC" returns at the next check.
          string[] tokens = ar.xmlResponse.Split(' ');
          version = tokens[1];
          for (int i = 0; i < tokens.Length; i++) {
            if (tokens[i].Contains(".")) {
              version = tokens[i];
              break;
            }
          }
          if (ar.xmlResponsePresent) {
            version_detected = true;
          }
        } catch (Exception) {
        }
        if (!version_detected) {
          return ar;
        }
        // On a freshly created database, performRestoreCert runs first; its response is then
        // overwritten by the closure result.
        if (!this.dbPresentOnCreate) {
          ar = PerformDoProtocolCommand(3);
          ar = doZWork(this.actionType, this.closureType, this.environment);
        }
        else {
          ar = doZWork(this.actionType, this.closureType, this.environment);
        }
      }
      else {
        ar = doZWork(this.actionType, this.closureType, this.environment);
      }

      // Runs whether the closure succeeded or failed, and its outcome never changes the returned
      // closure response.
      DBSqliteManager dbman = new DBSqliteManager();
      int lotteryTmpCount = dbman.getCountLotteryRemoteSpool(LotterySpoolItem.TMP_WROTE);
      int lotteryToSend = dbman.getLotteryRemoteSpool(0, LotterySpoolItem.TO_SEND).Count;
      bool sendAfter = dbman.getLotterySendAfter();
      dbman.closeConn();
      // Any one condition is enough. For example, zero temporary and zero pending items with
      // send-after enabled still call forceSend.
      if (sendAfter || lotteryTmpCount > 0 || lotteryToSend > 0) {
        LotterySplash ls = new LotterySplash(this.printer, 0);
        ls.forceSend();
      }

      return ar;
    }

    /// <summary>
    /// Turns exceptions from PerformZ into errorPresent plus the exception message instead of
    /// letting them propagate. For an actionType other than 0 it returns a default AEResponse
    /// untouched.
    /// </summary>
    private AEResponse doZWork(int actionType, int closureType, EnvironmentEnum environment) {
      AEResponse ar = new AEResponse();
      try {
        if (actionType == 0) {
          ar = this.PerformZ(environment);
        }
      }
      catch (Exception e) {
        ar.errorPresent = true;
        ar.errorDescription = e.Message;
      }
      return ar;
    }

    /// <summary>
    /// Maps 1 to a firmware version read and 3 to a certificate restore. Values 0, 2 and any others
    /// return a default AEResponse without contacting the printer.
    /// </summary>
    private AEResponse PerformDoProtocolCommand(int opertationType) {
      AEResponse ar = new AEResponse();
      if (opertationType != 0) {
        if (opertationType == 1) {
          ar = this.printer.PerformGetFWVersion();
        }
        else if (opertationType != 2 && opertationType == 3) {
          ar = this.printer.performRestoreCert();
        }
      }
      return ar;
    }

    /// <summary>
    /// Sends the closure, then syncs with the remote control server, downloads queued firmware, and
    /// marks updatePresent when a downloaded update awaits installation. Exceptions from the server
    /// and database steps are caught: an existing error is kept, otherwise only errorDescription
    /// takes the message. The closing receipt is printed outside that try, based on the final
    /// state.
    /// </summary>
    public AEResponse PerformZ(EnvironmentEnum env) {

      AEResponse ar = new AEResponse();
      // This response carries through every later step, so a closure error blocks the update
      // notice and selects the error receipt.
      ar = this.printer.performCorrispettivi(null, env, "", false);
      bool printCloseTicket;

        RemoteControlFunction rcfunc = new RemoteControlFunction(this.printer);
        RemoteControlDeviceStatus dstatus = rcfunc.getPrinterRemoteStatus();
        try {
        // The reply is not kept here; the next step reads queued firmware actions from the
        // database instead.
        rcfunc.callServerPrinterSer(dstatus);
        DBSqliteManager dbman = new DBSqliteManager();
        List<RemoteControlUpdateAction> fw_actions = dbman.getRemoteControlUpdateActionByTypeIdAndStatus(RemoteControlSettings.REMOTE_TYPE_FIRMWARE_UPDATE, RemoteControlSettings.REMOTE_ACTION_STATUS_SENT_BY_SERVER);
        dbman.closeConn();
        if (fw_actions != null && fw_actions.Count > 0) {
          for (int i = 0; i < fw_actions.Count; i++) {
            string downloadUrl = fw_actions[i].getDownloadUrl();
            // A URL without "LZS" is treated as a folder and gets FUSION.LZS appended; for
            // example, a base ending in "/fw/" becomes "/fw/FUSION.LZS".
            if (!downloadUrl.Contains("LZS"))
              downloadUrl += "FUSION.LZS";
            Directory.CreateDirectory(RemoteControlSettings.DownDir);
            try {
              // The local name is the new version id zero-padded to eight digits, so 1234 gives
              // FUSION_00001234.lzs. PerformFwLocalUpdate rebuilds the same name to find the file.
              string local_filename = string.Format("FUSION_{0:00000000}.lzs", fw_actions[i].getNewFwVersionId());
              using (WebClient webClient = new WebClient())
                webClient.DownloadFile(downloadUrl, RemoteControlSettings.DownDir + local_filename);
              DBSqliteManager db = new DBSqliteManager();
              // The downloaded status is what both the check below and PerformFwLocalUpdate later
              // select on.
              db.updateRemoteControlActionItem(fw_actions[i].getId(), RemoteControlSettings.REMOTE_ACTION_STATUS_FWDOWNLOAD, "Aggiornamento Firmware Scaricato");
              db.closeConn();
            }
            catch (Exception) {
              ar.errorPresent = true;
              ar.errorDescription = "Errore nello scaricamento dell'aggiornamento Firmware";
              DBSqliteManager db = new DBSqliteManager();
              db.updateRemoteControlActionItem(fw_actions[i].getId(), RemoteControlSettings.REMOTE_ACTION_STATUS_ERROR, "download_exc_error");
              db.closeConn();
            }
          }
        }
        DBSqliteManager dbman2 = new DBSqliteManager();
        List<int> actionIdList = dbman2.getRemoteControlActionIdList(RemoteControlSettings.REMOTE_ACTION_STATUS_FWDOWNLOAD);
        dbman2.closeConn();
        // Any action in downloaded state counts, whether from this run or an earlier one. It is
        // reported through updatePresent, with the new version's description placed in
        // errorDescription.
        if (dstatus != null && actionIdList.Count > 0) {
          DBSqliteManager dbman3 = new DBSqliteManager();
          RemoteControlUpdateAction fw_action = dbman3.getRemoteControlUpdateActionByStatus(RemoteControlSettings.REMOTE_ACTION_STATUS_FWDOWNLOAD);
          dbman3.closeConn();
          try {
            int.Parse(dstatus.getFw_rel());
          }
          catch (Exception) {
          }
          // Skipped when the closure or a download already failed, so the update notice never
          // replaces an error description.
          if (!ar.errorPresent) {
            ar.errorPresent = false;
            ar.errorDescription = fw_action.getNewFwVersionDescription();
            ar.updatePresent = true;
          }
        }
      }
      catch (Exception ex) {
        if (!ar.containsErrors()) {
          ar.errorDescription = ex.Message;
        }
      }
      DBSqliteManager dbMan2 = new DBSqliteManager();
      // The DllCloseTicket preference is read only after all remote steps. The error receipt adds
      // "Errore: " plus the error description as a third line.
      printCloseTicket = dbMan2.getPreferenceBool(DBPreferences.DllCloseTicket);
      dbMan2.closeConn();
      if (printCloseTicket) {
        if (ar.containsErrors())
          this.printTicket("CHIUSURA FISCALE - ERRORE", "La chiusura fiscale non e' andata a buon fine a causa di un errore", "Errore: " + ar.errorDescription);
        else
          this.printTicket("CHIUSURA FISCALE - COMPLETATA", "Chiusura fiscale eseguita correttamente");
      }
      return ar;
    }

    private void printTicket(string message, string subtitle) {
      this.printTicket(message, subtitle, "");
    }

    /// <summary>
    /// Prints a non-fiscal coupon: open, then the title rows, an empty row, the subtitle rows, an
    /// empty row, an optional third line, a final empty row, and close. Each row command is the row
    /// code, one leading digit (4 for the title, 1 otherwise), a two-digit length and the text;
    /// "100" is digit 1 with length 00, an empty row. Text of exactly 44 characters fits one row,
    /// and an empty title still sends a "400" row.
    /// </summary>
    private void printTicket(string message, string subtitle, string thirdLine) {
      this.printer.sendCommand(CommandList.CMD_OPEN_NF_COUPON);
      // Text over 44 characters is sent in 44-character chunks with length field "44"; the rest
      // goes with its own two-digit length, e.g. 50 characters give one 44-character row and a row
      // of length "06".
      while (message.Length > 44) {
        string str = message.Substring(0, 44);
        message = message.Substring(44);
        this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "444" + str);
      }
      this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "4" + string.Format("{0:D2}", message.Length) + message);
      Thread.Sleep(50);
      this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "100");
      Thread.Sleep(50);
      while (subtitle.Length > 44) {
        string str = subtitle.Substring(0, 44);
        subtitle = subtitle.Substring(44);
        this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "144" + str);
      }
      this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "1" + string.Format("{0:D2}", subtitle.Length) + subtitle);
      Thread.Sleep(50);
      this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "100");
      // An empty third line sends no text row, but the empty row after it is still printed.
      if (!thirdLine.Equals("")) {
        Thread.Sleep(50);
        while (thirdLine.Length > 44) {
          string str = thirdLine.Substring(0, 44);
          thirdLine = thirdLine.Substring(44);
          this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "144" + str);
        }
        this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "1" + string.Format("{0:D2}", thirdLine.Length) + thirdLine);
      }
      Thread.Sleep(50);
      this.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "100");
      Thread.Sleep(50);
      this.printer.sendCommand(CommandList.CMD_CLOSE_NF_DOC);
    }

    public RemoteControlUpdateAction getRemoteControlActionData()
    {
      return this.actionData;
    }

    /// <summary>
    /// Installs the firmware file that PerformZ downloaded for the action in downloaded state. It
    /// returns null when the printer status is unavailable, no such action exists, or the file is
    /// missing. A file failing the signature check gives printerError with "_file_not_valid".
    /// Progress starts at 0 and 2, rises during the checksum and the transfer, then reports 98, 99
    /// and 100.
    /// </summary>
    public AEResponse PerformFwLocalUpdate(BackgroundWorker bw)
    {
      int progressCount = 0;
      AEResponse response = null;
      bw.ReportProgress(progressCount);
      RemoteControlFunction rcfunc = new RemoteControlFunction(this.printer);
      RemoteControlDeviceStatus dstatus = rcfunc.getPrinterRemoteStatus();
      DBSqliteManager dbman1 = new DBSqliteManager();
      List<int> actionIdList = dbman1.getRemoteControlActionIdList(RemoteControlSettings.REMOTE_ACTION_STATUS_FWDOWNLOAD);
      dbman1.closeConn();
      if (dstatus != null && actionIdList.Count > 0)
      {
        DBSqliteManager dbman2 = new DBSqliteManager();
        RemoteControlUpdateAction fw_action = dbman2.getRemoteControlUpdateActionByStatus(RemoteControlSettings.REMOTE_ACTION_STATUS_FWDOWNLOAD);
        dbman2.closeConn();
        progressCount = 2;
        bw.ReportProgress(progressCount);
        // Stored so getRemoteControlActionData can expose the installed action after this call.
        this.actionData = fw_action;
        bool fileFound = false;
        string local_filename = string.Format("FUSION_{0:00000000}.lzs", this.actionData.getNewFwVersionId());
        string fw_to_update_file = RemoteControlSettings.DownDir + local_filename;
        if (File.Exists(fw_to_update_file))
        {
          fileFound = true;
        }
        if (fileFound)
        {
          byte[] fileBytes = null;
          byte[] firmwareBody = null;
          long length = new FileInfo(fw_to_update_file).Length;
          // If ReadAllBytes throws, fileBytes stays the zero-filled array of the file's length,
          // and that array is what verifyUpgFileSignature then checks.
          try
          {
            fileBytes = new byte[length];
            fileBytes = File.ReadAllBytes(fw_to_update_file);
          }
          catch (Exception ex)
          {
          }
          if (this.printer.verifyUpgFileSignature(fileBytes))
          {
            // The LZS header is dropped; only the body is summed, sized for the open command and
            // sent.
            firmwareBody = new byte[fileBytes.Length - GlobalLibConst.LZS_HEADER_LENGTH];
            Array.Copy(fileBytes, GlobalLibConst.LZS_HEADER_LENGTH, firmwareBody, 0, firmwareBody.Length);
            long checksum = 0;
            // Progress rises each time the index passes another fifth of the body. For example, a
            // 100-byte body (factor 20) steps at indexes 21, 41, 61 and 81, taking progress from 2
            // to 6.
            int factor1 = firmwareBody.Length / 5;
            int progMin1 = factor1;
            for (int index = 0; index < firmwareBody.Length; ++index)
            {
              if (index > progMin1)
              {
                ++progressCount;
                bw.ReportProgress(progressCount);
                progMin1 += factor1;
              }
              checksum += GeneralFunctions.byteToInteger(firmwareBody[index]);
            }
            // Keeps only the low 32 bits of the byteToInteger sum; for example, a sum of
            // 4,294,967,301 becomes 5.
            long checksumValue = checksum & uint.MaxValue;
            int sendBytecount = 50;
            // For example, a 1,234-byte body gives 24 full blocks and a 34-byte tail. The Take
            // count in the loop always works out to exactly 50.
            int blockCount = firmwareBody.Length / sendBytecount;
            int lastBlockLength = firmwareBody.Length % sendBytecount;
            response = this.printer.PerformFwLocalUpdateOpenFile(firmwareBody.Length);
            // With fewer than 90 blocks, factor2 is 0, so progress rises on every block after the
            // first.
            int factor2 = blockCount / 90;
            int progMin2 = factor2;
            for (int index = 0; index < blockCount; ++index)
            {
              // The first block that reports an error ends the loop, and the tail block is then
              // skipped.
              if (!response.containsErrors())
              {
                if (index > progMin2)
                {
                  ++progressCount;
                  bw.ReportProgress(progressCount);
                  progMin2 += factor2;
                }
                response = this.printer.PerformFwLocalUpdateSendFile(firmwareBody.Skip(index * sendBytecount).Take((index + 1) * sendBytecount - index * sendBytecount).ToArray(), sendBytecount);
              }
              else
                break;
            }
            bw.ReportProgress(98);
            if (!response.containsErrors() && lastBlockLength > 0)
              response = this.printer.PerformFwLocalUpdateSendFile(firmwareBody.Skip(blockCount * sendBytecount).Take(lastBlockLength).ToArray(), lastBlockLength);
            // CloseFile runs after any transfer outcome, and only its response decides whether the
            // firmware is loaded.
            response = this.printer.PerformFwLocalUpdateCloseFile(checksumValue);
            try {
              Thread.Sleep(250);
            }
            catch (Exception ex) {
            }
            if (!response.containsErrors())
              response = this.printer.PerformFwLocalUpdateLoadFirmware();
            if (!response.containsErrors())
            {
              try {
                Thread.Sleep(25000);
              }
              catch (Exception ex) {
              }

              bool waitingForVersion = true;
              AEResponse versionResponse;
              // Polls up to 30 times, one second apart, stopping early on a non-empty version
              // reply. After the 30th try the steps below run either way.
              for (int index = 0; waitingForVersion && index < 30; ++index) {
                versionResponse = this.printer.PerformGetFWVersion();
                if (!versionResponse.containsErrors() && versionResponse.xmlResponsePresent && versionResponse.xmlResponse.Length > 0)
                  waitingForVersion = false;
                try {
                  Thread.Sleep(1000);
                }
                catch (Exception ex) {
                }
              }
              try
              {
                byte[] fwBuffer = new byte[12];
                Array.Copy(fileBytes, 28, fwBuffer, 0, 12);
                string.Format("Aggiornamento del Firmware Fiscale - Versione {0} del 20{1}{2}-{3}{4}-{5}{6} - Provvedimento n.{7} del {8}", this.actionData.getNewFwVersionDescription(), fwBuffer[6], fwBuffer[7], fwBuffer[3], fwBuffer[4], fwBuffer[0], fwBuffer[1], "aaaa/nnnnnn", "aaaa-mm-gg");
              }
              catch (Exception ex) {
              }
              bw.ReportProgress(99);
              List<AETechActivity> techActivity = AETechActivity.getTechActivity();
              // Index 5 is used unless versioneCorr is exactly 7, which picks index 6. When
              // TechActInfo is non-empty, it is split as "version|release", so "A|B" sets version
              // A and release B; a value without "|" throws out of this method.
              AETechActivity aetechActivity = techActivity[5];
              if (GlobalLibConst.versioneCorr == 7)
              {
                aetechActivity = techActivity[6];

                if (this.actionData.getTechActInfo() != null && !this.actionData.getTechActInfo().Equals(""))
                {
                  aetechActivity.setSwVers(this.actionData.getTechActInfo().Split('|')[0]);
                  aetechActivity.setdRelease(this.actionData.getTechActInfo().Split('|')[1]);
                }
              }
              aetechActivity.setCFTecnico(this.actionData.getAgentData1());
              aetechActivity.setPIVALaboratorio(this.actionData.getAgentData2());
              aetechActivity.setDescription(this.actionData.getFileName());
              aetechActivity.setUserDescriptionRequired(true);
              Thread.Sleep(2000);
              // The technical activity, described by the action's file name, is reported through
              // performCorrispettivi. On failure the error flags stay set and only
              // errorDescription is replaced.
              response = this.printer.performCorrispettivi(aetechActivity, EnvironmentEnum.nothing, "", true);
              if (response.containsErrors())
                response.errorDescription = "Errore Invio corrispettivi\nL'aggiornamento è comunque correttamente installato";
            }
            bw.ReportProgress(100);
          }
          else
          {
            response = new AEResponse();
            response.printerError = true;
            response.printerErrorMessage = "_file_not_valid";
          }
        }
      }
      return response;
    }

    /// <summary>
    /// Installs a firmware file from an explicit path, using the same verify, checksum, 50-byte
    /// transfer, load and polling sequence as PerformFwLocalUpdate. It consults neither the
    /// database nor the printer's remote status. The technical activity takes fCode and pIva from
    /// the caller and the version details from an extended version reply. Returns null when the
    /// path does not exist, and an invalid signature gives printerError with "_file_not_valid".
    /// </summary>
    public AEResponse PerformFwUpdate(BackgroundWorker bw, string path, string fCode, string pIva)
    {
      int progressCount = 0;
      AEResponse response = null;
      bw.ReportProgress(progressCount);
      progressCount = 2;
      bw.ReportProgress(progressCount);
      bool fileFound = false;
      if (File.Exists(path)) {
        fileFound = true;
      }
      if (fileFound)
      {
        byte[] fileBytes = null;
        byte[] firmwareBody = null;
        long length = new FileInfo(path).Length;
        try
        {
          fileBytes = new byte[length];
          fileBytes = File.ReadAllBytes(path);
        }
        catch (Exception ex)
        {
        }
        if (this.printer.verifyUpgFileSignature(fileBytes))
        {
          firmwareBody = new byte[fileBytes.Length - GlobalLibConst.LZS_HEADER_LENGTH];
          Array.Copy(fileBytes, GlobalLibConst.LZS_HEADER_LENGTH, firmwareBody, 0, firmwareBody.Length);
          long checksum = 0;
          int factor1 = firmwareBody.Length / 5;
          int progMin1 = factor1;
          for (int index = 0; index < firmwareBody.Length; ++index)
          {
            if (index > progMin1)
            {
              ++progressCount;
              bw.ReportProgress(progressCount);
              progMin1 += factor1;
            }
            checksum += GeneralFunctions.byteToInteger(firmwareBody[index]);
          }
          long checksumValue = checksum & uint.MaxValue;
          int sendBytecount = 50;
          int blockCount = firmwareBody.Length / sendBytecount;
          int lastBlockLength = firmwareBody.Length % sendBytecount;
          response = this.printer.PerformFwLocalUpdateOpenFile(firmwareBody.Length);
          int factor2 = blockCount / 90;
          int progMin2 = factor2;
          for (int index = 0; index < blockCount; ++index)
          {
            if (!response.containsErrors())
            {
              if (index > progMin2)
              {
                ++progressCount;
                bw.ReportProgress(progressCount);
                progMin2 += factor2;
              }
              response = this.printer.PerformFwLocalUpdateSendFile(firmwareBody.Skip(index * sendBytecount).Take((index + 1) * sendBytecount - index * sendBytecount).ToArray(), sendBytecount);
            }
            else
              break;
          }
          bw.ReportProgress(98);
          if (!response.containsErrors() && lastBlockLength > 0)
            response = this.printer.PerformFwLocalUpdateSendFile(firmwareBody.Skip(blockCount * sendBytecount).Take(lastBlockLength).ToArray(), lastBlockLength);
          response = this.printer.PerformFwLocalUpdateCloseFile(checksumValue);
          try {
            Thread.Sleep(250);
          }
          catch (Exception ex) {
          }
          if (!response.containsErrors())
            response = this.printer.PerformFwLocalUpdateLoadFirmware();
          if (!response.containsErrors())
          {
            try {
              Thread.Sleep(25000);
            }
            catch (Exception ex) {
            }
            bool waitingForVersion = true;
            AEResponse versionResponse;
            for (int index = 0; waitingForVersion && index < 30; ++index) {
              versionResponse = this.printer.PerformGetFWVersion();
              if (!versionResponse.containsErrors() && versionResponse.xmlResponsePresent && versionResponse.xmlResponse.Length > 0)
                waitingForVersion = false;
              try {
                Thread.Sleep(1000);
              }
              catch (Exception ex) {
              }
            }
            try
            {
              byte[] fwBuffer = new byte[12];
              Array.Copy(fileBytes, 28, fwBuffer, 0, 12);
            }
            catch (Exception ex)
            {
            }
            bw.ReportProgress(99);
            List<AETechActivity> techActivity = AETechActivity.getTechActivity();
            string xmlResponse = this.printer.PerformGetFWVersionExtended().xmlResponse;
            // Takes a fixed-length window of 17 characters right after the first space-separated
            // token; a shorter response throws out of this method.
            string swVersion = xmlResponse.Substring(xmlResponse.Split(' ')[0].Length + 1, 17);
            AETechActivity aetechActivity;
            // Values below 7 use index 5. Values of 7 and above use index 6 and add the version
            // and release taken from swVersion.
            if (GlobalLibConst.versioneCorr < 7)
            {
              aetechActivity = techActivity[5];
            }
            else
            {
              aetechActivity = techActivity[6];
              // swVersion is split on its space into a version and a date part, shaped like
              // "xxxxxxxx dd/MM/yy". DateTime.Parse reads the date part with the current culture,
              // and the result is written as yyyy-MM-ddTHH:mm:ss.
              aetechActivity.setSwVers(swVersion.Split(' ')[0]);
              DateTime dateTime = DateTime.Parse(swVersion.Split(' ')[1]);
              aetechActivity.setdRelease(dateTime.ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "T"));
            }
            aetechActivity.setCFTecnico(fCode);
            aetechActivity.setPIVALaboratorio(pIva);
            // The description takes the date by position: characters 0-1, 3-4 and 6-7 of the
            // second part. It also takes 4 characters at offset 73 and 10 at offset 79 of the
            // extended reply, so a reply shorter than 89 characters throws here.
            aetechActivity.setDescription(string.Format("Aggiornamento del Software Non Fiscale - Versione {0} del {1}/{2}/20{3} - Dichiarazione n. {4} del {5}", swVersion.Split(' ')[0], swVersion.Split(' ')[1].Substring(0, 2), swVersion.Split(' ')[1].Substring(3, 2), swVersion.Split(' ')[1].Substring(6, 2), xmlResponse.Substring(73, 4), xmlResponse.Substring(79, 10)));
            aetechActivity.setUserDescriptionRequired(true);
            Thread.Sleep(2000);
            // Same reporting step as the local update; on failure only errorDescription is
            // replaced and the error flags are kept.
            response = this.printer.performCorrispettivi(aetechActivity, EnvironmentEnum.nothing, "", true);
            if (response.containsErrors())
              response.errorDescription = "Errore Invio corrispettivi\nL'aggiornamento è comunque correttamente installato";
          }
          bw.ReportProgress(100);
        }
        else
        {
          response = new AEResponse();
          response.printerError = true;
          response.printerErrorMessage = "_file_not_valid";
        }
      }
      return response;
    }
  }
}
