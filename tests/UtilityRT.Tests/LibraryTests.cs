/*
 * Exercises UtilityRTLib from outside. OpenPrinter opens a PrinterApi on the serial port named by
 * RT_SERIAL. Each printer test opens its own link, runs raw commands, file-system calls or
 * fiscal-memory calls through FSysPrinterUtils, and closes the link in a finally block. The
 * database test points GlobalLibConst.USER_DATA_FILES at a fresh directory so DBSqliteManager
 * builds its file from scratch, then restores the old path. The INI and fiscal-code tests need no
 * link at all.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using UtilityRTLib;
using UtilityRTLib.Dao;
using UtilityRTLib.Db;
using UtilityRTLib.ResponseApi;
using UtilityRTLib.Utils;
using Xunit;

namespace UtilityRT.Tests
{
    /// <summary>
    /// UtilityRTLib's link to the printer, its file system and fiscal memory helpers (against the
    /// printer stand-in on the serial port the script exposes), the local database and the checks.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Initialises the library before opening the serial link at 57600 baud, 8 data bits, one
        /// stop bit, no parity and no handshake. The assertion fails the calling test at once on a
        /// nonzero error code, so callers always get a connected printer, which they must close
        /// themselves; LotteryTests reuses this helper.
        /// </summary>
        internal static PrinterApi OpenPrinter()
        {
            PrinterApi printer = new PrinterApi();
            printer.InitLibrary();
            PrinterMessage opened = printer.OpenConnection(57600, 8, StopBits.One, Parity.None, LinkTests.Env("RT_SERIAL"),
                Handshake.None, false, false);
            Assert.Equal(0, opened.errorCode);
            return printer;
        }

        [Fact]
        public void PrinterApiReturnsThePayloadTheErrorAndTheClosedLink()
        {
            PrinterApi printer = OpenPrinter();
            Assert.True(printer.isConnected());
            // "1512" is the probe command used throughout these tests; its payload is "1".
            Assert.Equal("1", printer.sendCommandAndResponse("1512").printerResponse);

            // a printer error is the payload, the link reports no error
            APIReadResponse error = printer.sendCommandAndResponse(CommandList.CMD_FILE_READ + "120");
            Assert.Equal(0, error.errorCode);
            Assert.Equal("ERR12", error.printerResponse);

            printer.CloseConnection();
            Assert.False(printer.isConnected());
            // Once closed, the same probe fails at the link level with a nonzero errorCode and an
            // empty payload, unlike the printer-side error above, where errorCode stays 0.
            APIReadResponse closed = printer.sendCommandAndResponse("1512");
            Assert.NotEqual(0, closed.errorCode);
            Assert.Equal("", closed.printerResponse);
        }

        [Fact]
        public void CommandSentWithoutResponseLeavesTheNextCommandItsOwnReply()
        {
            PrinterApi printer = OpenPrinter();
            try
            {
                // sendCommand does not read the reply, yet the next sendCommandAndResponse must
                // still return "1" for its own command rather than whatever "1003" left behind.
                printer.sendCommand("1003");
                Assert.Equal("1", printer.sendCommandAndResponse("1512").printerResponse);
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void FileSystemListsWritesReadsCopiesAndDeletes()
        {
            PrinterApi printer = OpenPrinter();
            try
            {
                FSysPrinterUtils fs = new FSysPrinterUtils(printer);
                string dir = "mmc:0:\\TEST";
                // Thirty "<riga n=...>" elements joined into one string, so the write/read round
                // trip covers a file of several hundred characters rather than a single line.
                string text = string.Concat(Enumerable.Range(0, 30).Select(i => "<riga n=\"" + i + "\"/>"));
                Assert.True(fs.FSysCreateDir(dir));
                Assert.True(fs.FSysWriteFile(dir + "\\a.xml", text));
                // The listing holds "." and ".." first, then the one written file, in this order.
                Assert.Equal(new[] { ".", "..", "a.xml" }, fs.FSysGetFileList(dir));
                Assert.Equal(text, fs.FSysReadFile(dir + "\\a.xml"));

                // FSysCopyFile returns an int status, 0 on success, unlike the bool returned by
                // the other file calls.
                Assert.Equal(0, fs.FSysCopyFile(dir + "\\a.xml", dir + "\\b.xml"));
                Assert.Equal(text, fs.FSysReadFile(dir + "\\b.xml"));
                Assert.True(fs.FSysDeleteFile(dir + "\\a.xml"));
                Assert.True(fs.FSysDeleteFile(dir + "\\b.xml"));
                Assert.DoesNotContain("b.xml", fs.FSysGetFileList(dir));

                // a missing source stops the copy at its first step
                Assert.Equal(3, fs.FSysCopyFile(dir + "\\a.xml", dir + "\\c.xml"));
                // Reading a file that does not exist yields an empty string.
                Assert.Equal("", fs.FSysReadFile(dir + "\\a.xml"));

                // a hex block the printer refuses (no file open) is not a written file
                Assert.False(fs.FSysWriteFileRawByteHex(dir + "\\c.bin", new byte[] { 1 }, 0, false, false));
                // block announcements the closed link does not take: a full block, a shorter tail
                printer.CloseConnection();
                Assert.False(fs.FSysWriteFileBlock(dir + "\\c.bin", new byte[1024], false, false));
                Assert.False(fs.FSysWriteFileBlock(dir + "\\c.bin", new byte[10], false, false));
            }
            finally
            {
                // CloseConnection can run here a second time after the close above, so the test
                // relies on closing an already closed link not throwing.
                printer.CloseConnection();
            }
        }

        [Fact]
        public void FiscalMemoryAreaKeepsWhatIsWritten()
        {
            PrinterApi printer = OpenPrinter();
            try
            {
                FSysPrinterUtils fs = new FSysPrinterUtils(printer);
                // Each byte is i * 7 cut to a byte (i = 37 gives 259, stored as 3), so the pattern
                // is neither zeros nor a plain counter and a misplaced byte would show.
                byte[] certificate = Enumerable.Range(0, 150).Select(i => (byte)(i * 7)).ToArray();
                // The same 1024 argument is given to write and read so both address one area.
                Assert.True(fs.FMWriteBuffer(certificate, 1024));
                Assert.Equal(certificate, fs.FMReadBuffer(1024));
                Assert.True(fs.FMClearAll());
                // After FMClearAll the read returns an empty array, not 150 zero bytes.
                Assert.Empty(fs.FMReadBuffer(1024));

                // sections the closed link does not answer are a failed read, not zeros
                printer.CloseConnection();
                // Both a longer and a shorter read must come back null.
                Assert.Null(fs.FMReadBufferRaw(1024, 64));
                Assert.Null(fs.FMReadBufferRaw(1024, 4));
            }
            finally
            {
                printer.CloseConnection();
            }
        }

        [Fact]
        public void DatabaseIsCreatedOnFirstUseAndKeepsWhatIsStored()
        {
            // The path is a static shared by every test in the process, so it is saved here and
            // restored in finally.
            string saved = GlobalLibConst.USER_DATA_FILES;
            // A unique "new-" subdirectory guarantees no database file is there yet, so the
            // not-present case can be checked first.
            GlobalLibConst.USER_DATA_FILES = Path.Combine(saved, "new-" + Guid.NewGuid().ToString("N"));
            DBSqliteManager db = null;
            try
            {
                Assert.False(DBSqliteManager.dataBaseIsAlreadyPresent());
                // Constructing the manager is what creates the database file.
                db = new DBSqliteManager();
                Assert.True(DBSqliteManager.dataBaseIsAlreadyPresent());
                // updateDB brings the schema to version "6", recorded as the DbVer preference.
                db.updateDB();
                Assert.Equal("6", db.getPreference("DbVer"));

                // DllCloseTicket reads true in a newly created database.
                Assert.True(db.getPreferenceBool(DBPreferences.DllCloseTicket));
                db.setPreferenceBool(DBPreferences.DllCloseTicket, false);
                Assert.False(db.getPreferenceBool(DBPreferences.DllCloseTicket));

                db.UpdateMemoryPasswd("segreta");
                Assert.Equal("segreta", db.getMemoryPasswd());

                RemoteControlUpdateAction action = new RemoteControlUpdateAction();
                action.setId(7);
                action.setTypeId(1);
                action.setStatusId(2);
                action.setNewFwVersionId(12);
                action.setTechActInfo("1.02|2021-03-05");
                // The insert returns 1 for a new row and -1 when Id 7 already exists; the later
                // Single() shows the duplicate added no second row.
                Assert.Equal(1, db.insertRemoteControlActionItem(action));
                Assert.Equal(-1, db.insertRemoteControlActionItem(action));   // its Id is taken
                // The action inserted with status 2 is listed as pending.
                Assert.Equal(new[] { 7 }, db.getRemoteControlPendingActionIdList());
                // Updates by Id: status 4 and note "fatto"; the tech info string survives
                // unchanged.
                db.updateRemoteControlActionItem(7, 4, "fatto");
                RemoteControlUpdateAction stored = db.getRemoteControlActionList().Single();
                Assert.Equal(4, stored.getStatusId());
                Assert.Equal("fatto", stored.getNote());
                Assert.Equal("1.02|2021-03-05", stored.getTechActInfo());

                LotterySpoolItem item = new LotterySpoolItem();
                item.setEnvironment(GlobalLibConst.ENVIRONMENT.ToString());
                item.setStatus(LotterySpoolItem.TO_SEND);
                item.setNumTicket("12");
                item.setOperationType(LotteryTicketType.REFUND);
                db.insertLotteryRemoteSpool(item);
                LotterySpoolItem spooled = db.getLotteryRemoteSpool(0, LotterySpoolItem.TO_SEND).Single();
                Assert.Equal("12", spooled.getNumTicket());
                Assert.Equal(LotteryTicketType.REFUND, spooled.getOperationType());
                // the one record is at row 0 of the file, the next one goes after it
                Assert.Equal(216, db.getNextRowLotteryRemoteSpool());
                // Closing here releases the file so a separate SQLiteConnection can change a row
                // directly.
                db.closeConn();
                db = null;

                // a reference date stored with its leading zero dropped
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + GlobalLibConst.USER_DATA_FILES + "\\" + DBSqliteManager.DB_NAME))
                {
                    conn.Open();
                    // Writes a 13-character value into every spool row, bypassing the library.
                    using (SQLiteCommand cmd = new SQLiteCommand("UPDATE LotteryRemoteSpool SET DateTimeRA='5301410062024'", conn))
                        cmd.ExecuteNonQuery();
                }
                db = new DBSqliteManager();
                // Reading back restores 14 characters: "5301410062024" becomes "05301410062024".
                Assert.Equal("05301410062024", db.getLotteryRemoteSpool(0, LotterySpoolItem.TO_SEND).Single().getDateTimeRAString());
                db.closeConn();
                db = null;
                // closed, the database file is no longer held open
                Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget),
                    target => target != null && target.StartsWith(GlobalLibConst.USER_DATA_FILES));
            }
            finally
            {
                // db is only non-null here when an assertion failed before a closeConn, which is
                // why each close is followed by db = null.
                if (db != null)
                    db.closeConn();
                GlobalLibConst.USER_DATA_FILES = saved;
            }
        }

        [Fact]
        public void IniFileReadsSectionsAndKeys()
        {
            // The text uses CRLF endings and a blank line between the two sections.
            INIFile ini = new INIFile("[GENERALI]\r\nZNUM=0012\r\nDATA=05/03/24\r\n\r\n[IVA_01]\r\nALIQUOTA=22.00\r\n");
            Assert.Equal(new[] { "GENERALI", "IVA_01" }, ini.getAllSectionNames());
            Assert.Equal("0012", ini.getStrProperty("GENERALI", "ZNUM"));
            Assert.Equal("22.00", ini.getStrProperty("IVA_01", "ALIQUOTA"));
            // A missing section gives an empty string, not null.
            Assert.Equal("", ini.getStrProperty("IVA_02", "ALIQUOTA"));
        }

        [Fact]
        public void FiscalCodeAndVatNumberChecks()
        {
            // Each true/false pair differs only in its last character, so the false cases show the
            // check character itself is validated.
            Assert.True(GeneralFunctions.controllaCF("RSSMRA80A01H501U"));
            Assert.False(GeneralFunctions.controllaCF("RSSMRA80A01H501V"));
            Assert.True(GeneralFunctions.ControllaPIVA("12345678903"));
            Assert.False(GeneralFunctions.ControllaPIVA("12345678904"));
        }
    }
}
