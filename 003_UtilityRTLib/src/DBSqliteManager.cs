/*
 * Keeps one SQLite database file in the user data folder and reads and writes three kinds of data
 * in it: key/value preferences in two tables, remote-control actions, and a spool of lottery
 * records. All instances share one static connection, command and reader. openConn claims a
 * process-wide flag before opening the connection and closeConn releases it, so the two must be
 * paired, and each query method assumes the connection is open. Each query on the shared
 * connection gets its command from newCommand, which first closes the previous reader, so a reader
 * stays valid only until the next query. Most writes go through executeQuery, which logs failures
 * and returns -1 instead of throwing; reads let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using UtilityRTLib.Dao;
using UtilityRTLib.Log;
using UtilityRTLib.Utils;
using static UtilityRTLib.Utils.GlobalLibConst;


namespace UtilityRTLib
{
    [System.Reflection.Obfuscation(Feature = "preserve-identity")]
    public class DBSqliteManager
    {
        /// <summary>
        /// File name of the database. It is joined to USER_DATA_FILES with a backslash wherever a
        /// path is built here, so changing it before the first construction changes which file is
        /// checked, created and opened.
        /// </summary>
        public static string DB_NAME = "utilityrt.sqlite";

        /// <summary>
        /// Shared by every instance through openConn and closeConn; it is null until the first
        /// openConn, so any query before that fails with a NullReferenceException inside
        /// newCommand.
        /// </summary>
        static SQLiteConnection sqlite_conn;
        /// <summary>
        /// Holds the latest query's command so that newCommand and closeConn can dispose it later.
        /// </summary>
        static SQLiteCommand sqlite_cmd;
        /// <summary>
        /// Holds the latest query's reader; methods that return values read through it leave it
        /// open, and the next newCommand or closeConn closes it.
        /// </summary>
        static SQLiteDataReader sqlite_datareader;
        /// <summary>
        /// Guards only the check and set of the occupied flag in openConn, not the queries that run
        /// afterwards.
        /// </summary>
        static readonly object connLock = new object();

        string dbConnection;

        /// <summary>
        /// Formats for DateTimeRA, tried in order by ParseExact. Leading fields may have lost a
        /// zero, so the stored text is padded back to 14 digits first: "5301410062024" (13 digits)
        /// is read as "05301410062024". The shortest, "ddMMyyyy", carries the date only.
        /// </summary>
        private string[] dateFormats = new string[]{ "ssmmHHddMMyyyy","smmHHddMMyyyy", "mmHHddMMyyyy", "mHHddMMyyyy", "HHddMMyyyy","HddMMyyyy", "ddMMyyyy"};



        public DBSqliteManager()
        {
            // The first use on a new machine creates the database; updateDB() then brings it to
            // the current version.
            bool newDB = !dataBaseIsAlreadyPresent();
            if (newDB)
            {
                // CreateDirectory does nothing when the folder already exists. It must run before
                // createEmptyDB, because creating the file needs the folder to be there.
                Directory.CreateDirectory(GlobalLibConst.USER_DATA_FILES);
                createEmptyDB();
            }
            // The constructor returns with the connection open and the occupied flag set. The
            // caller must call closeConn, or the next openConn anywhere in the process waits
            // forever.
            DBSqliteManager.openConn();
            if (newDB)
            {
                // The tables are built only for a file this constructor created, so an existing
                // database skips both calls. createAllTables has to come first because
                // createLotterySpool inserts a row into RemoteServicePreferences, which
                // createAllTables creates.
                createAllTables();
                createLotterySpool();
            }
        }

        public static void openConn()
        {
            // Busy-wait on a process-wide flag: the loop only exits when closeConn on another
            // instance clears it, and it burns a CPU core while waiting. The lock makes the wait
            // and the set one step, so only one of two threads that see the flag false proceeds.
            lock (connLock)
            {
                while (GlobalLibConst.dbOccupied)
                {
                }
                GlobalLibConst.dbOccupied = true;
            }

            // The connection, command and reader are static, so every instance shares them;
            // closeConn closes the connection before the next openConn replaces it.
            sqlite_conn = new SQLiteConnection("Data Source=" + GlobalLibConst.USER_DATA_FILES + "\\" + DB_NAME + "; PRAGMA journal_mode = WAL;");
            // Open runs outside the lock, after the flag is set. If it throws, the flag stays set
            // until some closeConn clears it.
            sqlite_conn.Open();
        }

        public void closeConn()
        {
            if(sqlite_datareader != null)
            {
                sqlite_datareader.Close();
            }
            // sqlite_cmd is only assigned by query methods, so it is null before the first query.
            if (sqlite_cmd != null)
            {
                sqlite_cmd.Dispose();
            }
            // The connection is closed only after the reader and the command, so no open statement
            // remains on it.
            sqlite_conn.Close();

            // Clearing the flag lets a waiting openConn continue. The flag is cleared only after
            // Close returns, so an exception in an earlier step leaves it set.
            GlobalLibConst.dbOccupied = false;
        }

        public static bool dataBaseIsAlreadyPresent()
        {
            // Path.Combine with a single argument returns it unchanged; the separator comes from
            // the hand-built concatenation.
            string path = System.IO.Path.Combine(GlobalLibConst.USER_DATA_FILES + "\\" + DB_NAME);
            if (File.Exists(path))
            {

                return true;
            }
            else
                return false;
        }

        public static void createEmptyDB()
        {
            // Only an empty file is created here; the schema comes from createAllTables and
            // createLotterySpool once the connection is open.
            SQLiteConnection.CreateFile(GlobalLibConst.USER_DATA_FILES + "\\" + DB_NAME);            
        }

        /// <summary>
        /// Runs a statement that returns no rows and gives back ExecuteNonQuery's count of changed
        /// rows. Any exception is logged and turned into -1, so callers can detect failure only by
        /// checking for -1, and a failed statement never stops a sequence of calls such as the ones
        /// in createAllTables.
        /// </summary>
        private int executeQuery(string query, params SQLiteParameter[] parameters)
        {
            int outcome = -1;
            try
            {
                // The command is stored in the static field so that the next newCommand or
                // closeConn disposes it.
                sqlite_cmd = newCommand();
                sqlite_cmd.CommandText = query;
                // With no parameters given, an empty array is added and the query runs as written.
                sqlite_cmd.Parameters.AddRange(parameters);
                outcome = sqlite_cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                AppLog.LogMessageOnFile("executeQuery error");
                AppLog.LogMessageOnFile(e);
                outcome = -1;

            }
            return outcome;
        }

        /// <summary>
        /// A command for the next query. The previous query's reader is closed and its command
        /// disposed first, so replacing them leaves no statement or lock open and closeConn can
        /// close the connection.
        /// </summary>
        private static SQLiteCommand newCommand()
        {
            if (sqlite_datareader != null)
            {
                sqlite_datareader.Close();
            }
            if (sqlite_cmd != null)
            {
                sqlite_cmd.Dispose();
            }
            // Every command is made on the shared connection, so openConn must have run and
            // closeConn must not have run since then.
            return sqlite_conn.CreateCommand();
        }

        private static SQLiteParameter textParam(string name, object value)
        {
            // Every value is bound as text. Because the argument is typed as object,
            // Convert.ToString turns a null value into an empty string, so a null argument is
            // stored as empty text rather than NULL; an int 5 is stored as "5".
            return new SQLiteParameter(name, Convert.ToString(value));
        }

        public void updateDB()
        {
            // Walks the stored schema version forward. It needs the DbVer row that initAllTables
            // seeds with "2"; if that row is missing, Read finds nothing and GetString throws.
            string query = "SELECT Value FROM Preferences WHERE Key='DbVer'";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            sqlite_datareader.Read();
            // The version is stored as text and parsed here. The reader opened above stays open
            // until the first executeQuery call, whose newCommand closes it.
            int dbVer = int.Parse(sqlite_datareader.GetString(0));

            // The checks run in sequence and each one increments dbVer, so one call can apply
            // several steps. A version-2 database runs all four: 2 to 3, 4, 5 and 6, and 6 is
            // written back at the end. A version outside 2 to 5 applies no step and is rewritten
            // unchanged.
            if (dbVer == 2)
            {
                // Adds the TechActInfo column that the CREATE TABLE in createAllTables lacks. The
                // row mappers read it at position 17, and insertRemoteControlActionItem supplies
                // 18 values, so both depend on this step having run.
                query = "ALTER TABLE  RemoteControlAction ADD COLUMN TechActInfo typeof TEXT DEFAULT \"\"";
                executeQuery(query);
                dbVer++;
            }

            if (dbVer == 3)
            {
                // Passing null for Id lets AUTOINCREMENT assign it, so these inserts do not depend
                // on how many preference rows already exist.
                query = "INSERT INTO Preferences VALUES (null, 'SelectedAgency', 'false')";
                executeQuery(query);
                dbVer++;
            }

            if (dbVer == 4)
            {
                query = "INSERT INTO Preferences VALUES (null, 'DllCloseTicket', 'true')";
                executeQuery(query);
                dbVer++;
            }

            if (dbVer == 5)
            {
                query = "INSERT INTO Preferences VALUES (null, 'MemoryPasswd', '')";
                executeQuery(query);
                dbVer++;
            }

            // dbVer is an int, so only digits are put into the statement.
            query = "UPDATE Preferences SET Value='" + dbVer + "' WHERE Key='DbVer'";
            executeQuery(query);
        }

        /// <summary>
        /// Returns the Value of the first row with that key. If the key is missing, Read finds no
        /// row and GetString throws. A NULL value also throws instead of returning null.
        /// </summary>
        public string getPreference(string key)
        {
            string query = "SELECT Value FROM Preferences WHERE Key=@key";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_cmd.Parameters.Add(textParam("@key", key));
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            sqlite_datareader.Read();

            return sqlite_datareader.GetString(0);
        }

        public bool getPreferenceBool(string key)
        {
            string query = "SELECT Value FROM Preferences WHERE Key=@key";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_cmd.Parameters.Add(textParam("@key", key));
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            sqlite_datareader.Read();

            string val = sqlite_datareader.GetString(0);

            // The comparison trims the text and ignores case, so " TRUE " reads as true and any
            // other text, including "1", reads as false.
            if (val != null && val.ToLower().Trim().Equals("true"))
                return true;
            else
                return false;
        }

        public int setPreferenceBool(string key, bool value)
        {
            // bool.ToString gives "True" or "False". Lowercasing yields "true" or "false", the
            // same form that updateDB seeds.
            return setPreference(key, value.ToString().ToLower().Trim());
        }

        public int setPreference(string key, string value)
        {
            // An UPDATE only. For a key with no row nothing is inserted and the result is 0, so a
            // new key has to be seeded first, as updateDB does.
            string query = "UPDATE Preferences SET Value=@value WHERE Key=@key";
            return executeQuery(query, textParam("@value", value), textParam("@key", key));
        }

        public RemoteControlUpdateAction getRemoteControlUpdateActionById(int id)
        {
            RemoteControlUpdateAction item = new RemoteControlUpdateAction();

            // The id is an int and is put straight into the statement. Because Id is the primary
            // key, at most one row matches.
            string query = "SELECT " +
                " Id, " +
                " TypeId, " +
                " StatusId, " +
                " DeployTypeId, " +
                " CreationTimestamp, " +
                " ExecutionTimestamp, " +
                " AutoBurn, " +
                " Note, " +
                " DownloadUrl, " +
                " FileName, " +
                " NewFwVersionId, " +
                " NewFwVersionDescription, " +
                " AgentData1, " +
                " AgentData2, " +
                " AgentData3, " +
                " AgentData4, " +
                " SentToServer, " +
                " TechActInfo " +
                " FROM RemoteControlAction WHERE Id = " + id;

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();


            // With no matching row the loop never runs and the method returns a freshly
            // constructed item, not null. Callers can detect a miss only through the item's field
            // values.
            while (sqlite_datareader.Read())
            {
                var raw = sqlite_datareader.GetValue(0);
                // Each value goes through GetValue and ToString. A NULL column becomes "" through
                // DBNull.ToString, which leaves text fields empty but makes int.Parse throw for
                // numeric fields.
                item.Id = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(1);
                item.TypeId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(2);
                item.StatusId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(3);
                item.DeployTypeId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(4);
                item.CreationTimestamp = raw.ToString();

                raw = sqlite_datareader.GetValue(5);
                item.ExecutionTimestamp = raw.ToString();

                raw = sqlite_datareader.GetValue(6);
                // AutoBurn and NewFwVersionId are TEXT columns holding digits, which is why they
                // are parsed rather than read as integers.
                item.AutoBurn = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(7);
                item.Note = raw.ToString();

                raw = sqlite_datareader.GetValue(8);
                item.DownloadUrl = raw.ToString();

                raw = sqlite_datareader.GetValue(9);
                item.FileName = raw.ToString();

                raw = sqlite_datareader.GetValue(10);
                item.NewFwVersionId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(11);
                item.NewFwVersionDescription = raw.ToString();

                raw = sqlite_datareader.GetValue(12);
                item.AgentData1 = raw.ToString();

                raw = sqlite_datareader.GetValue(13);
                item.AgentData2 = raw.ToString();

                raw = sqlite_datareader.GetValue(14);
                item.AgentData3 = raw.ToString();

                raw = sqlite_datareader.GetValue(15);
                item.AgentData4 = raw.ToString();

                raw = sqlite_datareader.GetValue(16);
                item.SentToServer = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(17);
                item.TechActInfo = raw.ToString();
            }

            return item;
        }

        public RemoteControlUpdateAction getRemoteControlUpdateActionByStatus(int status)
        {
            RemoteControlUpdateAction item = new RemoteControlUpdateAction();

            // StatusId is not unique, so several rows can match.
            string query = "SELECT " +
                " Id, " +
                " TypeId, " +
                " StatusId, " +
                " DeployTypeId, " +
                " CreationTimestamp, " +
                " ExecutionTimestamp, " +
                " AutoBurn, " +
                " Note, " +
                " DownloadUrl, " +
                " FileName, " +
                " NewFwVersionId, " +
                " NewFwVersionDescription, " +
                " AgentData1, " +
                " AgentData2, " +
                " AgentData3, " +
                " AgentData4, " +
                " SentToServer, " +
                " TechActInfo " +
                " FROM RemoteControlAction WHERE StatusId = " + status;

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();


            // The same item is overwritten for each row, so the result holds the fields of the
            // last row read. The statement has no ORDER BY, so which row that is depends on
            // SQLite's scan order. With no match, a freshly constructed item is returned.
            while (sqlite_datareader.Read())
            {
                var raw = sqlite_datareader.GetValue(0);
                item.Id = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(1);
                item.TypeId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(2);
                item.StatusId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(3);
                item.DeployTypeId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(4);
                item.CreationTimestamp = raw.ToString();

                raw = sqlite_datareader.GetValue(5);
                item.ExecutionTimestamp = raw.ToString();

                raw = sqlite_datareader.GetValue(6);
                item.AutoBurn = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(7);
                item.Note = raw.ToString();

                raw = sqlite_datareader.GetValue(8);
                item.DownloadUrl = raw.ToString();

                raw = sqlite_datareader.GetValue(9);
                item.FileName = raw.ToString();

                raw = sqlite_datareader.GetValue(10);
                item.NewFwVersionId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(11);
                item.NewFwVersionDescription = raw.ToString();

                raw = sqlite_datareader.GetValue(12);
                item.AgentData1 = raw.ToString();

                raw = sqlite_datareader.GetValue(13);
                item.AgentData2 = raw.ToString();

                raw = sqlite_datareader.GetValue(14);
                item.AgentData3 = raw.ToString();

                raw = sqlite_datareader.GetValue(15);
                item.AgentData4 = raw.ToString();

                raw = sqlite_datareader.GetValue(16);
                item.SentToServer = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(17);
                item.TechActInfo = raw.ToString();
            }

            return item;
        }

        public List<RemoteControlUpdateAction> getRemoteControlUpdateActionByTypeIdAndStatus(int TypeId, int statusId)
        {
            // Both ints are put straight into the statement; rows must match the type and the
            // status at once.
            string query = "SELECT " +
                " Id, " +
                " TypeId, " +
                " StatusId, " +
                " DeployTypeId, " +
                " CreationTimestamp, " +
                " ExecutionTimestamp, " +
                " AutoBurn, " +
                " Note, " +
                " DownloadUrl, " +
                " FileName, " +
                " NewFwVersionId, " +
                " NewFwVersionDescription, " +
                " AgentData1, " +
                " AgentData2, " +
                " AgentData3, " +
                " AgentData4, " +
                " SentToServer, " +
                " TechActInfo " +
                " FROM RemoteControlAction" + 
                " WHERE TypeId = " + TypeId +
                " AND StatusId=" + statusId;

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            List <RemoteControlUpdateAction> remoteControlUpdateActionList = new List<RemoteControlUpdateAction>();

            while (sqlite_datareader.Read())
            {
                // A new item is made for each row, so every match appears in the list; with no
                // match the list is empty.
                RemoteControlUpdateAction item = new RemoteControlUpdateAction();

                var raw = sqlite_datareader.GetValue(0);
                item.Id = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(1);
                item.TypeId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(2);
                item.StatusId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(3);
                item.DeployTypeId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(4);
                item.CreationTimestamp = raw.ToString();

                raw = sqlite_datareader.GetValue(5);
                item.ExecutionTimestamp = raw.ToString();

                raw = sqlite_datareader.GetValue(6);
                item.AutoBurn = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(7);
                item.Note = raw.ToString();

                raw = sqlite_datareader.GetValue(8);
                item.DownloadUrl = raw.ToString();

                raw = sqlite_datareader.GetValue(9);
                item.FileName = raw.ToString();

                raw = sqlite_datareader.GetValue(10);
                item.NewFwVersionId = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(11);
                item.NewFwVersionDescription = raw.ToString();

                raw = sqlite_datareader.GetValue(12);
                item.AgentData1 = raw.ToString();

                raw = sqlite_datareader.GetValue(13);
                item.AgentData2 = raw.ToString();

                raw = sqlite_datareader.GetValue(14);
                item.AgentData3 = raw.ToString();

                raw = sqlite_datareader.GetValue(15);
                item.AgentData4 = raw.ToString();

                raw = sqlite_datareader.GetValue(16);
                item.SentToServer = int.Parse(raw.ToString());

                raw = sqlite_datareader.GetValue(17);
                item.TechActInfo = raw.ToString();

                remoteControlUpdateActionList.Add(item);
            }

            return remoteControlUpdateActionList;
        }

        public List<KeyValueGeneric> getRemoteServicePreferences()
        {
            List<KeyValueGeneric> retList = new List<KeyValueGeneric>();

            // Reads columns by position from SELECT *, so it relies on the Id, Key, Value order
            // created in createAllTables.
            string query = "SELECT * FROM RemoteServicePreferences";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            while (sqlite_datareader.Read())
            {
                KeyValueGeneric item = new KeyValueGeneric();
                item.key = sqlite_datareader.GetString(1);
                // initAllTables seeds most retailer values as NULL, and this check turns them into
                // "" instead of letting GetString throw.
                if (!sqlite_datareader.IsDBNull(2))
                {
                    item.value = sqlite_datareader.GetString(2);
                }
                else
                    item.value = "";

                retList.Add(item);
            }

            return retList;
        }

        public int updateRemoteServicePreferencesValue(string key, string value)
        {
            // Like setPreference, this changes an existing row only; an unknown key returns 0.
            string query = "UPDATE RemoteServicePreferences SET Value=@value WHERE Key = @key";

            return executeQuery(query, textParam("@value", value), textParam("@key", key));
        }

        private void initAllTables()
        {
            // A new database starts at version 2; updateDB is what adds the TechActInfo column and
            // the later preference rows.
            string query = "INSERT INTO 'Preferences' ('Id','Key','Value') VALUES (1,'DbVer','2')";
            executeQuery(query);

            // Fixed Ids 1 to 6 fill the preference rows. Later rows, such as LotterySendAfter and
            // RetailerVATL, are inserted without an Id, so AUTOINCREMENT gives them Ids above
            // these.
            query = "INSERT INTO 'RemoteServicePreferences' ('Id','Key','Value') VALUES (1,'RetailerId',NULL)";
            executeQuery(query);

            query = "INSERT INTO 'RemoteServicePreferences' ('Id','Key','Value') VALUES (2,'RetailerInfo',NULL)";
            executeQuery(query);

            query = "INSERT INTO 'RemoteServicePreferences' ('Id','Key','Value') VALUES (3,'RetailerCode',NULL)";
            executeQuery(query);

            query = "INSERT INTO 'RemoteServicePreferences' ('Id','Key','Value') VALUES (4,'RetailerDescription',NULL)";
            executeQuery(query);

            query = "INSERT INTO 'RemoteServicePreferences' ('Id','Key','Value') VALUES (5,'RetailerCap',NULL)";
            executeQuery(query);

            query = "INSERT INTO 'RemoteServicePreferences' ('Id','Key','Value') VALUES (6,'RetailerCountry','')";
            executeQuery(query);
        }

        public void createAllTables()
        {
            // Each CREATE goes through executeQuery and has no IF NOT EXISTS, so an existing table
            // is logged and returns -1 while the remaining steps still run.
            string query = "CREATE TABLE 'RemoteServicePreferences' ('Id'\tINTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,'Key'\tTEXT NOT NULL,'Value'\tTEXT)";
            executeQuery(query);

            query = "CREATE TABLE 'Preferences' ('Id'\tINTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,'Key'\tTEXT NOT NULL,'Value'\tTEXT)";

            executeQuery(query);

            // Id has no AUTOINCREMENT, so insertRemoteControlActionItem must supply it. The column
            // order here sets the positions that getRemoteControlActionList reads from SELECT *,
            // with TechActInfo later appended at position 17 by updateDB.
            query = "CREATE TABLE 'RemoteControlAction' ('Id' INTEGER NOT NULL PRIMARY KEY, 'TypeId' INTEGER NOT NULL, 'StatusId'\tINTEGER NOT NULL, 'DeployTypeId' INTEGER, 'CreationTimestamp' TEXT, 'ExecutionTimestamp' TEXT, 'AutoBurn' TEXT, 'Note' TEXT, 'DownloadUrl' TEXT, 'FileName'\tTEXT, 'NewFwVersionId' TEXT, 'NewFwVersionDescription'\tTEXT, 'AgentData1' TEXT, 'AgentData2' TEXT, 'AgentData3' TEXT, 'AgentData4' TEXT, 'SentToServer' INTEGER );";
            executeQuery(query);

            // The seed rows are inserted only after both preference tables exist.
            initAllTables();


        }

        ////////////////////////////////////////////////////////////
        //              LOTTERY TABLES
        ////////////////////////////////////////////////////////////


        public int removeLotteryRemoteSpoolAll()
        {
            // Deletes every row in every environment, unlike the spool reads, which filter on
            // ENVIRONMENT; returns the number of rows removed, or -1.
            string query = "DELETE FROM LotteryRemoteSpool";
            return executeQuery(query);
        }

        public void createLotterySpool()
        {

            // IF NOT EXISTS lets this run against a database that already has the table without an
            // error. The column order matters because insertLotteryRemoteSpool fills all 23
            // columns by position, with no column list.
            string query = "CREATE TABLE IF NOT EXISTS 'LotteryRemoteSpool' " +
                            "('Id'\tINTEGER PRIMARY KEY AUTOINCREMENT," +
                            "'SignedXML'\tTEXT," +
                            "'UnsignedXML'\tTEXT," +
                            "'RawJSON'\tTEXT," +
                            "'DateTime'\tTEXT," +
                            "'DateTimeEdit'\tTEXT," +
                            "'Status'\tINTEGER," +
                            "'Environment'\tTEXT," +
                            "'IdResponse'\tTEXT," +
                            "'NumTicket'\tTEXT," +
                            "'NumClosure'\tTEXT," +
                            "'OperationType'\tTEXT," +
                            "'ResponseXML'\tTEXT," +
                            "'ResponseExitCode'\tTEXT," +
                            "'ResponseCode'\tTEXT," +
                            "'ResponseDesc'\tTEXT," +
                            "'DateTimeRA'\tTEXT," +
                            "'NumTicketRA'\tTEXT," +
                            "'NumClosureRA'\tTEXT," +
                            "'SerialDevice'\tTEXT," +
                            " 'ParentID'\tINTEGER," +
                            " 'SendCounter'\tINTEGER," +
                            " 'RowFile'\tINTEGER );";
            
            executeQuery(query);
            // Adds the LotterySendAfter preference only if it is absent, so a second call does not
            // insert a duplicate key.
            if (!existLotterySendAfter())
                addLotterySendAfter();

        }


        private void addLotterySendAfter()
        {           

            // No Id is given, so AUTOINCREMENT assigns one; the flag starts as "0".
            string query = "INSERT INTO RemoteServicePreferences (Key, Value) VALUES ('LotterySendAfter', '0')";
            executeQuery(query);
        }

        public void updLotterySendAfter(bool data)
        {
            // Only "1" or "0" is ever written, which are the two values getLotterySendAfter tells
            // apart.
            string query = "UPDATE RemoteServicePreferences SET ";
            if (data)
                query += "Value='1'";
            else
                query += "Value='0'";

            query += " WHERE Key='LotterySendAfter'";
            executeQuery(query);

        }

        public bool getLotterySendAfter()
        {
            string query = "SELECT Value FROM RemoteServicePreferences WHERE Key='LotterySendAfter'";
            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            sqlite_datareader.Read();
            // Only the exact text "1" reads as true. If the row is missing or its value is NULL,
            // GetString throws.
            if (!sqlite_datareader.GetString(0).Equals("1"))
                return false;
            else
                return true;
           

        }

        public bool existLotterySendAfter()
        {
            string query = "SELECT Key FROM RemoteServicePreferences WHERE Key='LotterySendAfter'";
            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            // Decides from the reader's StepCount right after ExecuteReader; no row is read with
            // Read.
            if (sqlite_datareader.StepCount <= 0)
                return false;
            else
                return true;

        }

        public int insertLotteryRemoteSpool(LotterySpoolItem item)
        {
            DateTime dtNow = DateTime.Now;
            // The creation time is written in the same fourteen-digit, seconds-first layout that
            // getLotteryRemoteSpool parses with ParseExact. DateTime and DateTimeEdit both get
            // this value when the row is inserted.
            string dtNowS = dtNow.ToString("ssmmHHddMMyyyy");

            var parID = item.getParentID();          
            // Id is null so AUTOINCREMENT assigns it. Status, ParentID, SendCounter and RowFile
            // are numbers placed directly into the statement; all other values are bound as text,
            // so nulls among them are stored as empty text.
            string query = "INSERT INTO LotteryRemoteSpool VALUES(null," +
                "@signedXml," +
                "@unsignedXml," +
                "@rawJson," +
                "'" + dtNowS + "'," +
                "'" + dtNowS + "'," +

                item.getStatus() + "," +
                "@environment," +
                "@idResponse," +
                "@numTicket," +
                "@numClosure," +
                "@operationType," +
                "@responseXml," +
                "@responseExitCode," +
                "@responseCode," +
                "@responseDesc," +
                "@dateTimeRA," +
                "@numTicketRA," +
                "@numClosureRA," +
                "@serialDevice," +
                parID + "," +
                item.getSendCounter() + "," +
                item.getRowFile() + ")";

            // OperationType is stored as the text from castToTicketTypeString, and
            // getLotteryRemoteSpool turns it back with castToStringTicketType.
            return executeQuery(query,
                textParam("@signedXml", item.getSignedXML()),
                textParam("@unsignedXml", item.getUnsignedXML()),
                textParam("@rawJson", item.getRawJSON()),
                textParam("@environment", item.getEnvironment()),
                textParam("@idResponse", item.getIdResponse()),
                textParam("@numTicket", item.getNumTicket()),
                textParam("@numClosure", item.getNumClosure()),
                textParam("@operationType", LotteryItemRow.castToTicketTypeString(item.getOperationType())),
                textParam("@responseXml", item.getResponseXML()),
                textParam("@responseExitCode", item.getResponseExitCode()),
                textParam("@responseCode", item.getResponseCode()),
                textParam("@responseDesc", item.getResponseDesc()),
                textParam("@dateTimeRA", !item.getDateTimeRAString().Equals("00000001010001") ? item.getDateTimeRAString() : ""),
                textParam("@numTicketRA", item.getNumTicketRA()),
                textParam("@numClosureRA", item.getNumClosureRA()),
                textParam("@serialDevice", item.getSerialDevice()));
        }

        public long getLastInsertID()
        {
            // Takes the highest Id rather than the connection's last-insert id. With AUTOINCREMENT
            // the newest row has the highest Id, so right after insertLotteryRemoteSpool this is
            // that row, provided no other insert came in between. On an empty table MAX is NULL
            // and GetInt32 throws.
            string query = "SELECT max(Id) FROM LotteryRemoteSpool";
            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            sqlite_datareader.Read();
            return sqlite_datareader.GetInt32(0);
        }

        public int removeLotteryPackageForExport()
        {
            // Removes Status 3 rows in every environment and returns the number removed.
            string query = "DELETE FROM LotteryRemoteSpool WHERE Status=3";
            return executeQuery(query);

        }

        public List<LotterySpoolItem> getLotteryRemoteSpool(int Id, int Status)
        {
            // Passing 0 or -1 for a filter argument turns that filter off in the five-argument
            // overload.
            return getLotteryRemoteSpool(Id, Status, 0, -1, -1);
        }

        public List<LotterySpoolItem> getLotteryRemoteSpoolByParentID(int parID)
        {
            // Selects the children of one parent row, in every status of the current environment.
            return getLotteryRemoteSpool(0, -1, parID, -1, -1);
        }

        public List<LotterySpoolItem> getLotteryRemoteSpoolByNumClo(int num, int closure)
        {
            // Both the ticket number and the closure number must be above zero, or neither is used
            // as a filter.
            return getLotteryRemoteSpool(0, -1, 0, num, closure);
        }


        public List<LotterySpoolItem> getLotteryRemoteSpool(int Id, int Status, int ParentID, int num, int closure)
        {
            string customWHERE = "";

            // ENVIRONMENT comes from the static import of GlobalLibConst, so every spool read is
            // limited to the current environment.
            customWHERE += " WHERE Environment='" + ENVIRONMENT + "'";

            // A filter is added only when its argument is in range: Id above 0, Status 0 or more,
            // ParentID above 0. getLotteryRemoteSpoolByParentID(7) therefore produces WHERE
            // Environment='…' and ParentID='7' ORDER BY Id.
            if (Id > 0)
                customWHERE += " and Id='" + Id + "' ";

            if (Status >= 0)
                customWHERE += " and Status='" + Status + "' ";

            if (ParentID > 0)
                customWHERE += " and ParentID='" + ParentID + "' ";

            if (num > 0 && closure > 0)
            {
                // NumTicket and NumClosure are TEXT columns, so they are compared as text: a
                // stored "0012" does not match num 12. Status, Id and ParentID have INTEGER
                // affinity, so their quoted values still compare as numbers.
                customWHERE += " and NumTicket='" + num + "' and NumClosure='" + closure + "' ";
            }


            // The reads below use positions in this list, not table order; NumClosureRA is at 17
            // and NumTicketRA at 18 here, the reverse of the table.
            string query = "SELECT " +
                "Id, " +
                "SignedXML, " +
                "UnsignedXML, " +
                "RawJSON, " +
                "DateTime, " +
                "Status, " +
                "Environment, " +
                "IdResponse, " +
                "NumTicket, " +
                "NumClosure, " +
                "DateTimeEdit, " +
                "OperationType, " +
                "ResponseXML, " +
                "ResponseExitCode, " +
                "ResponseCode, " +
                "ResponseDesc, " +
                "DateTimeRA, " +
                "NumClosureRA, " +
                "NumTicketRA, " +
                "SerialDevice, " +
                "ParentID, " +
                "SendCounter, " +
                "RowFile FROM LotteryRemoteSpool " + customWHERE +
                "ORDER BY Id";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            List<LotterySpoolItem> retList = new List<LotterySpoolItem>();

            while (sqlite_datareader.Read())
            {
                LotterySpoolItem item = new LotterySpoolItem();
                // GetString and GetInt32 throw on NULL. Text values written by
                // insertLotteryRemoteSpool are never NULL, since textParam turns null into empty
                // text, but a NULL written some other way aborts the whole list.
                item.setId(sqlite_datareader.GetInt32(0));
                item.setSignedXML(sqlite_datareader.GetString(1));
                item.setUnsignedXML(sqlite_datareader.GetString(2));
                item.setRawJSON(sqlite_datareader.GetString(3));

                // Exact parsing with the seconds-first layout: any stored text of another shape
                // throws and the method returns no list at all.
                item.setDateTime(DateTime.ParseExact(
                    sqlite_datareader.GetString(4),
                    "ssmmHHddMMyyyy",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None));
                item.setStatus(sqlite_datareader.GetInt32(5));
                item.setEnvironment(sqlite_datareader.GetString(6));
                item.setIdResponse(sqlite_datareader.GetString(7));
                item.setNumTicket(sqlite_datareader.GetString(8));
                item.setNumClosure(sqlite_datareader.GetString(9));

                item.setDateTimeEdit(DateTime.ParseExact(
                    sqlite_datareader.GetString(10),
                    "ssmmHHddMMyyyy",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None));

                item.setOperationType(LotteryItemRow.castToStringTicketType(sqlite_datareader.GetString(11)));
                item.setResponseXML(sqlite_datareader.GetString(12));
                item.setResponseExitCode(sqlite_datareader.GetString(13));
                item.setResponseCode(sqlite_datareader.GetString(14));
                item.setResponseDesc(sqlite_datareader.GetString(15));
                // Empty text maps to the placeholder DateTime; other text is padded to 14 digits
                // and tried against dateFormats. An eight-digit date-only value gains six leading
                // zeros and so reads as midnight of that date through the first format.
                item.setDateTimeRA(
                    !sqlite_datareader.GetString(16).Equals("") ?
                    DateTime.ParseExact(
                    sqlite_datareader.GetString(16).PadLeft(14, '0'),
                    dateFormats,
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None) :
                    DateTime.ParseExact(
                    "00000001010001",
                    "ssmmHHddMMyyyy",
                    System.Globalization.CultureInfo.InvariantCulture));
                item.setNumClosureRA(sqlite_datareader.GetString(17));
                item.setNumTicketRA(sqlite_datareader.GetString(18));
                item.setSerialDevice(sqlite_datareader.GetString(19));
                item.setParentID(sqlite_datareader.GetInt32(20));
                item.setSendCounter(sqlite_datareader.GetInt32(21));
                item.setRowFile(sqlite_datareader.GetInt32(22));

                retList.Add(item);
            }

            // Closing the reader here releases its statement now rather than at the next query;
            // newCommand and closeConn tolerate the reader already being closed.
            if (sqlite_datareader != null && !sqlite_datareader.IsClosed)
            {
                sqlite_datareader.Close();
            }

            return retList;
        }


        /// <summary>
        /// Returns where the next record starts in the file: the largest RowFile plus 216, the
        /// record length. With MAX(RowFile) 432 the result is 648. An empty table gives 0.
        /// </summary>
        public int getNextRowLotteryRemoteSpool()
        {
            int maxFileLen = 0;
            int count = 0;
            string customWHERE = "";
            // customWHERE stays empty, so the maximum and the count cover every environment,
            // unlike getLotteryRemoteSpool.
            string query = "SELECT MAX(RowFile), count(Id) FROM LotteryRemoteSpool " + customWHERE;
            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            while (sqlite_datareader.Read())
            {
                // On an empty table MAX is NULL, which GetValue turns into DBNull and ToString
                // into "", so the branch is skipped and count stays 0.
                if (sqlite_datareader.GetValue(0).ToString() != null && !sqlite_datareader.GetValue(0).ToString().Equals(""))
                {
                    maxFileLen = int.Parse(sqlite_datareader.GetValue(0).ToString());
                    count = sqlite_datareader.GetInt32(1);
                }
            }

            if (sqlite_datareader != null && !sqlite_datareader.IsClosed)
            {
                sqlite_datareader.Close();
            }

            // Checking count rather than the maximum keeps a table with one row at RowFile 0
            // distinct from an empty one: the first gives 216, the second 0.
            if(count==0)
                maxFileLen = 0;
            else
                maxFileLen += LotterySplash.ROW_LENGTH;

            return maxFileLen;
        }

        public int getCountLotteryRemoteSpool()
        {
            // Status -1 turns the status filter off, so this counts every row of the current
            // environment.
            return getCountLotteryRemoteSpool(0, -1);
        }


        public int getCountLotteryRemoteSpool(int  status)
        {
            return getCountLotteryRemoteSpool(0, status);
        }

        public int getCountLotteryRemoteSpool(int Id, int Status)
        {
            int count = 0;
             string customWHERE = "";

            // Filters work as in getLotteryRemoteSpool: Id above 0 and Status 0 or more are
            // applied, and the environment is always applied.
            customWHERE += " WHERE Environment='"+ENVIRONMENT + "'";

            if (Id > 0)
                customWHERE += " and Id='" + Id + "' ";

            if (Status >= 0)
                customWHERE += " and Status='" + Status + "' ";

            string query = "SELECT COUNT(*) " +
               
                "FROM LotteryRemoteSpool " + customWHERE +
                "ORDER BY Id";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();             

            // COUNT(*) always returns one row, so the loop reads once, giving 0 for no matches.
            while (sqlite_datareader.Read())
            {
               count = sqlite_datareader.GetInt32(0);
            }

            if (sqlite_datareader != null && !sqlite_datareader.IsClosed)
            {
                sqlite_datareader.Close();
            }

            return count;
        }

        public int getCountLotteryPending()
        {
            int count = 0;

            // Counts Status 2 and 4 in every environment, since there is no Environment filter,
            // unlike getCountLotteryRemoteSpool.
            string query = string.Format(
                "SELECT count(*) FROM LotteryRemoteSpool " +
                "WHERE (Status = 2 OR Status = 4)");

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            if (sqlite_datareader.Read())
            {
                count = sqlite_datareader.GetInt32(0);
            }

            if (sqlite_datareader != null && !sqlite_datareader.IsClosed)
            {
                sqlite_datareader.Close();
            }

            return count;
        }


        public int updateLotteryRemoteSpoolByParentID(
            int parID,
            int Status,
            string idRes,
            string codeRes,
            string descRes,
            string extRes,
            int counterR)
        {
            DateTime dtNow = DateTime.Now;
            string dtNowS = dtNow.ToString("ssmmHHddMMyyyy");

            // Sets the outcome on every child of the parent at once, stamping the current time as
            // the edit time.
            string query = "UPDATE LotteryRemoteSpool SET ";

            query += "DateTimeEdit = '" + dtNowS + "',";
            query += "Status  = " + Status + ",";
            query += "IdResponse = @idRes,";
            query += "ResponseExitCode = @extRes,";
            query += "ResponseCode = @codeRes,";
            query += "ResponseDesc = @descRes,";
            query += "SendCounter = '" + counterR + "'";

            // Only children still in the PROCESSING state change; others keep their values. The
            // result is the number of children updated, 0 when none are processing.
            query += " WHERE ParentID=" + parID +" AND Status='"+LotterySpoolItem.PROCESSING+ "'";

            return executeQuery(query,
                textParam("@idRes", idRes),
                textParam("@extRes", extRes),
                textParam("@codeRes", codeRes),
                textParam("@descRes", descRes));
        }

        public int updateLotteryRemoteSpool(LotterySpoolItem item)
        {
            // Passing null stamps DateTimeEdit with the current time.
            return updateLotteryRemoteSpool(item, null);
        }

        public int updateLotteryRemoteSpool(LotterySpoolItem item, DateTime? dtEdit)
        {
            DateTime dtNow = DateTime.Now;
            string dtFormat = "ssmmHHddMMyyyy";
            string query = "UPDATE LotteryRemoteSpool SET ";

            // The value of dtEdit is not used, only whether it is null: when it is not null, the
            // item's own getDateTimeEdit is written; when it is null, the current time is written.
            if (dtEdit != null)
                query += "DateTimeEdit = '" + item.getDateTimeEdit().ToString(dtFormat) + "',";
            else
                query += "DateTimeEdit = '" + dtNow.ToString(dtFormat) + "',";

            query += "Status = " + item.getStatus() + ",";

            query += "Environment = @environment,";
            query += "IdResponse = @idResponse,";
            query += "ResponseXML = @responseXml,";
            query += "ResponseExitCode = @responseExitCode,";
            query += "ResponseCode = @responseCode,";
            query += "ResponseDesc = @responseDesc,";
            // The placeholder RA date is stored as empty text here too, matching
            // insertLotteryRemoteSpool; C# != compares the string contents.
            query += "DateTimeRA = '" + (item.getDateTimeRAString() != "00000001010001" ? item.getDateTimeRAString() : "") + "',";
            query += "NumClosureRA = @numClosureRA,";
            query += "NumTicketRA = @numTicketRA,";
            query += "SerialDevice = @serialDevice,";
            query += "ParentID = " + item.getParentID() + ",";
            query += "SendCounter = " + item.getSendCounter();

            // SignedXML, UnsignedXML, RawJSON, DateTime, NumTicket, NumClosure, OperationType and
            // RowFile are not in the SET list, so they keep their values from the insert.
            query += " WHERE Id=" + item.getId();

            return executeQuery(query,
                textParam("@environment", item.getEnvironment()),
                textParam("@idResponse", item.getIdResponse()),
                textParam("@responseXml", item.getResponseXML()),
                textParam("@responseExitCode", item.getResponseExitCode()),
                textParam("@responseCode", item.getResponseCode()),
                textParam("@responseDesc", item.getResponseDesc()),
                textParam("@numClosureRA", item.getNumClosureRA()),
                textParam("@numTicketRA", item.getNumTicketRA()),
                textParam("@serialDevice", item.getSerialDevice()));
        }

        public int updateLotteryRemoteSpoolStatusRaw(int parID, int Status,int rowFile,  DateTime? dtEdit)
        {

            // Passing null for responseCode leaves ResponseExitCode unchanged.
            return updateLotteryRemoteSpoolStatusRaw(parID, Status, null, rowFile, dtEdit);
        }


        public int updateLotteryRemoteSpoolStatusRaw(int parID, int Status, string responseCode, int rowFile, DateTime? dtEdit)
        {
            // A given dtEdit is written as the edit time; without one the current time is used.
            DateTime dtNow = dtEdit.HasValue ? dtEdit.Value : DateTime.Now;

            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            string dtFormat = "ssmmHHddMMyyyy";
            string query = "UPDATE LotteryRemoteSpool SET ";

            query += "DateTimeEdit = '" + dtNow.ToString(dtFormat) + "',";
            query += "Status = " + Status;

            // A rowFile of -1 or less leaves RowFile as it is.
            if(rowFile > -1)
                query += ",RowFile = '" + rowFile + "'";

            if(responseCode != null)
            {
                // The response code is written to ResponseExitCode, not ResponseCode, and only
                // when one is given.
                query += ",ResponseExitCode = @responseCode";
                parameters.Add(textParam("@responseCode", responseCode));
            }

            // Despite the argument's name, it is matched against Id, not ParentID.
            query +=  " WHERE Id=" + parID;

            return executeQuery(query, parameters.ToArray());
        }

        public int updateLotteryRemoteSpoolStatus(int parID, int Status, int rowFile)
        {
            DateTime dtNow = DateTime.Now;
            string dtFormat = "ssmmHHddMMyyyy";
            string query = "UPDATE LotteryRemoteSpool SET " +
                "DateTimeEdit = '" + dtNow.ToString(dtFormat) + "', Status = " + Status;

            if (rowFile > -1)
                query += ", RowFile = " + rowFile;

            // Matches by Id, and only while the row is still in TMP_TO_WRITE, so a row in any
            // other state is left alone and the result is 0.
            query += " WHERE Id=" + parID + " AND Status='"+LotterySpoolItem.TMP_TO_WRITE+"'" ;               

            return executeQuery(query);
        }

        /////////////////////////////////////////////////////////
        //          REMOTE CONTROL TABLE
        ////////////////////////////////////////////////////////
        public int deleteAllRemoteControlActions()
        {
            int outcome = -1;
            string query = "DELETE FROM RemoteControlAction";

            // Runs its own command instead of executeQuery, so a failure returns -1 without being
            // logged.
            try
            {
                sqlite_cmd = newCommand();
                sqlite_cmd.CommandText = query;
                outcome = sqlite_cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                outcome = -1;
            }

            return outcome;
        }

        /// <summary>
        /// Returns the rows inserted, or -1 when the insert failed, e.g. on an Id already stored.
        /// </summary>
        public int insertRemoteControlActionItem(RemoteControlUpdateAction item)
        {
            // The caller supplies Id, because the column has no AUTOINCREMENT. AutoBurn and
            // NewFwVersionId are written as quoted text to match their TEXT columns, and the 18
            // values require the TechActInfo column that updateDB adds.
            string query = "INSERT INTO RemoteControlAction VALUES(" +
                item.getId() + "," +
                item.getTypeId() + "," +
                item.getStatusId() + "," +
                item.getDeployTypeId() + "," +
                "@creationTimestamp," +
                "@executionTimestamp," +
                "'" + item.getAutoBurn() + "'," +
                "@note," +
                "@downloadUrl," +
                "@fileName," +
                "'" + item.getNewFwVersionId() + "'," +
                "@newFwVersionDescription," +
                "@agentData1," +
                "@agentData2," +
                "@agentData3," +
                "@agentData4," +
                item.getSentToServer() + "," +
                "@techActInfo" +
                ")";
            
            return executeQuery(query,
                textParam("@creationTimestamp", item.getCreationTimestamp()),
                textParam("@executionTimestamp", item.getExecutionTimestamp()),
                textParam("@note", item.getNote()),
                textParam("@downloadUrl", item.getDownloadUrl()),
                textParam("@fileName", item.getFileName()),
                textParam("@newFwVersionDescription", item.getNewFwVersionDescription()),
                textParam("@agentData1", item.getAgentData1()),
                textParam("@agentData2", item.getAgentData2()),
                textParam("@agentData3", item.getAgentData3()),
                textParam("@agentData4", item.getAgentData4()),
                textParam("@techActInfo", item.getTechActInfo()));
        }


        public List<int> getRemoteControlPendingActionIdList()
        {
            List<int> idList = new List<int>();

            // Returns the ids whose StatusId is in this fixed set, in ascending order; an empty
            // list when none match.
            string query = "SELECT Id FROM RemoteControlAction WHERE StatusId IN(1,2,5,7,9) ORDER BY Id";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();


            while (sqlite_datareader.Read())
            {
                var raw = sqlite_datareader.GetValue(0);
                idList.Add(int.Parse(raw.ToString()));
            }
            return idList;
        }

        public List<int> getRemoteControlActionIdList(int statusId)
        {
            List<int> idList = new List<int>();

            // statusId is an int placed straight into the statement.
            string query = "SELECT Id FROM RemoteControlAction WHERE StatusId = " + statusId + " ORDER BY Id";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();


            while (sqlite_datareader.Read())
            {
                var raw = sqlite_datareader.GetValue(0);
                idList.Add(int.Parse(raw.ToString()));
            }
            return idList;
        }

        public List<int> getRemoteControlNotSentToServer()
        {
            List<int> idList = new List<int>();

            // Lists actions whose SentToServer is 0, lowest Id first.
            string query = "SELECT Id FROM RemoteControlAction WHERE SentToServer = 0 ORDER BY Id";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();


            while (sqlite_datareader.Read())
            {
                var raw = sqlite_datareader.GetValue(0);
                idList.Add(int.Parse(raw.ToString()));
            }
            return idList;
        }

        public List<RemoteControlUpdateAction> getRemoteControlActionList()
        {
            List<RemoteControlUpdateAction> returnList = new List<RemoteControlUpdateAction>();

            // Positional reads from SELECT * follow the column order of createAllTables, with
            // TechActInfo at 17 after updateDB. Unlike getRemoteControlUpdateActionById, typed
            // getters are used here, so a NULL in any column throws instead of becoming empty
            // text.
            string query = "SELECT * FROM RemoteControlAction";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            while (sqlite_datareader.Read())
            {
                RemoteControlUpdateAction item = new RemoteControlUpdateAction();

                item.setId(sqlite_datareader.GetInt32(0));
                item.setTypeId(sqlite_datareader.GetInt32(1));
                item.setStatusId(sqlite_datareader.GetInt32(2));
                item.setDeployTypeId(sqlite_datareader.GetInt32(3));
                item.setCreationTimestamp(sqlite_datareader.GetString(4));
                item.setExecutionTimestamp(sqlite_datareader.GetString(5));
                // AutoBurn and NewFwVersionId come back as text and must hold digits, or int.Parse
                // throws.
                item.setAutoBurn(int.Parse(sqlite_datareader.GetString(6)));
                item.setNote(sqlite_datareader.GetString(7));
                item.setDownloadUrl(sqlite_datareader.GetString(8));
                item.setFileName(sqlite_datareader.GetString(9));
                item.setNewFwVersionId(int.Parse(sqlite_datareader.GetString(10)));
                item.setNewFwVersionDescription(sqlite_datareader.GetString(11));
                item.setAgentData1(sqlite_datareader.GetString(12));
                item.setAgentData2(sqlite_datareader.GetString(13));
                item.setAgentData3(sqlite_datareader.GetString(14));
                item.setAgentData4(sqlite_datareader.GetString(15));
                item.setSentToServer(sqlite_datareader.GetInt32(16));
                item.setTechActInfo(sqlite_datareader.GetString(17));

                returnList.Add(item);
            }
            return returnList;
        }

        public int updateRemoteControlActionItem(int id, int newStatusId,string note)
        {
            // ExecutionTimestamp is set to whole seconds since the start of 1970 in UTC, written
            // as text: 90 seconds past that start is stored as '90'.
            string query = "UPDATE RemoteControlAction SET StatusId = " + newStatusId + 
                ",ExecutionTimestamp = '" + (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds + "'" +
                ",Note = @note" +
                " WHERE Id=" + id + ";";

            return executeQuery(query, textParam("@note", note));
        }

        public int updateRemoteControlActionItemToServer(int id, int sentToServer)
        {
            string query = "UPDATE RemoteControlAction SET " +
                "ExecutionTimestamp = '" + (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds + "'" +                
                ",SentToServer = " + sentToServer + 
                " WHERE Id=" + id + ";";

            return executeQuery(query);
        }

        public String getRetailerVATL()
        {
             String retailerVATL = null;

            string query = "SELECT Value from RemoteServicePreferences where Key='RetailerVATL'";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            // With no row the result stays null, which insertUpdateRetailerVATL uses to choose
            // between INSERT and UPDATE. A row whose Value is NULL yields "" through
            // DBNull.ToString, so it still counts as present.
            while (sqlite_datareader.Read())
            {
                retailerVATL = sqlite_datareader.GetValue(0).ToString();
            }
            if (sqlite_datareader != null && !sqlite_datareader.IsClosed)
            {
                sqlite_datareader.Close();
            }
            return retailerVATL;

        }

        public void insertUpdateRetailerVATL(string item)
        {
            string query = "";
            // The first call inserts the row and later calls update it, so only one RetailerVATL
            // row is created this way.
            if (getRetailerVATL() == null)
            {
                // Passing null for Id lets AUTOINCREMENT assign it.
                query = "INSERT INTO RemoteServicePreferences VALUES(null, 'RetailerVATL',@item)";
            }
            else
            {
                query = "UPDATE RemoteServicePreferences SET Value=@item WHERE Key='RetailerVATL'";

            }
            executeQuery(query, textParam("@item", item));
        }


        /// <summary>
        /// Like getNextRowLotteryRemoteSpool: only an empty table returns 0; with one row at
        /// RowFile 0 the result is 216.
        /// </summary>
        public int getNextIndexRowLotteryRemoteSpool()
        {
            int maxFileLen = 0;
            int count = 0;
            string customWHERE = "";
            // Counts every environment, as getNextRowLotteryRemoteSpool does; the only difference
            // is that the count is parsed from text.
            string query = "SELECT MAX(RowFile), count(Id) FROM LotteryRemoteSpool " + customWHERE;
            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            while (sqlite_datareader.Read())
            {
                if (sqlite_datareader.GetValue(0).ToString() != null && !sqlite_datareader.GetValue(0).ToString().Equals(""))
                {
                    maxFileLen = int.Parse(sqlite_datareader.GetValue(0).ToString());
                    count = int.Parse(sqlite_datareader.GetValue(1).ToString());
                }
            }

            if (sqlite_datareader != null && !sqlite_datareader.IsClosed)
            {
                sqlite_datareader.Close();
            }

            if (count == 0)
                maxFileLen = 0;
            else
                maxFileLen += LotterySplash.ROW_LENGTH;

            return maxFileLen;
        }

        public string getMemoryPasswd()
        {
            string query = "SELECT Value FROM Preferences WHERE Key = 'MemoryPasswd'";

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            // Returns "" when the row is absent, which happens before updateDB has moved past
            // version 5. A NULL value still makes GetString throw.
            string memoryPasswd = "";
            if (sqlite_datareader.Read())
            {
                memoryPasswd = sqlite_datareader.GetString(0);
            }
            return memoryPasswd;
        }

        public void UpdateMemoryPasswd(string passwd)
        {
            // SQLite table names ignore case, so "preferences" is the Preferences table. Without a
            // MemoryPasswd row nothing changes and nothing is inserted.
            string query = "UPDATE preferences SET Value = @passwd WHERE Key = 'MemoryPasswd'";
            executeQuery(query, textParam("@passwd", passwd));
        }

        public int getLastDocSend()
        {
            int lastRecord = 0;
            // Picks the highest Id whose ResponseXML is neither NULL nor empty, in any
            // environment; the method returns 0 when there is none.
            string customWHERE = "where ResponseXML IS NOT NULL and ResponseXML<>'' " +
                    " order by Id desc limit 1";

            

            string query = "SELECT Id FROM LotteryRemoteSpool " + customWHERE;

            sqlite_cmd = newCommand();
            sqlite_cmd.CommandText = query;
            sqlite_datareader = sqlite_cmd.ExecuteReader();

            if(sqlite_datareader.Read())
            {
                lastRecord = sqlite_datareader.GetInt32(0);
            }
          
            return lastRecord;
        }

        public bool removeSuccessData()
        {
            bool outcome = false;
            // Runs outside the try, so an exception from this read propagates to the caller.
            int lastRecord = getLastDocSend();

            try
            {
                // Deletes accepted rows below the last answered Id minus 5, across all
                // environments. With the last answered Id 40, matching rows with Id under 35 go,
                // and 35 through 40 stay. With none answered, the limit is -5 and nothing is
                // deleted. executeQuery catches its own exceptions, so outcome is true even when
                // it returns -1.
                executeQuery("DELETE FROM LotteryRemoteSpool where (ResponseExitCode='AC' or ResponseCode='AC' or ResponseCode='SC') " +
                    "and (Id<'" + (lastRecord - 5) + "');");

                outcome = true;
            }
            catch (Exception )
            {
            }

            return outcome;
        }

        public int updateLotteryRemoteSpoolError(int ID, LotteryResponseSC err)
        {
            // Only ResponseCode and ResponseDesc change; DateTimeEdit and Status keep their
            // values.
            string query = "UPDATE LotteryRemoteSpool SET ";
            query += "ResponseCode = @code,";
            query += "ResponseDesc = @description";

            query += " WHERE Id = " + ID + ";";

            return executeQuery(query,
                textParam("@code", err.getCodice()),
                textParam("@description", err.getDescrizione()));
        }



        private static void InitializeDatabase()
        {
            // Works on its own connection to a relative file in the current working directory,
            // outside the shared connection and the occupied flag. Any exception is swallowed, so
            // a second run, whose CREATE TABLE fails on the existing table, ends silently.
            try
            {
                SQLiteConnection conn = new SQLiteConnection("Data Source=aa.db;");
                conn.Open();
                var command = conn.CreateCommand();
                command.CommandText = "CREATE TABLE test (id integer primary key, text varchar(100));";
                command.ExecuteNonQuery();

                command.CommandText = "INSERT INTO test (id, text) VALUES (1, 'Hello World');";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }

        }
    }
}
