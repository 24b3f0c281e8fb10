/*
 * Runs one background thread that, on each cycle, reads the ids of unsent actions from SQLite,
 * loads each action and posts the finished ones as JSON to the server's
 * RemoteControl/UpdateActionStatus. Each database step opens its own DBSqliteManager and closes it
 * in a finally block before any network call, so no connection is held while waiting on HTTP. An
 * action is marked as sent only when the reply reports exactly one updated row; otherwise it is
 * tried again on the next cycle.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using UtilityRTLib.Enum;
using UtilityRTLib.Log;
using UtilityRTLib.RemoteControl;
using UtilityRTLib.Utils;

namespace UtilityRTLib.Service
{
    /// <summary>
    /// Background hand-over of the remote-control actions' outcomes: every minute the actions
    /// that ended (OK, warning, error, aborted) and were not yet sent go to the server, and each
    /// one the server stored is marked as sent.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "preserve-identity")]
    public static class PrintManagerRemoteActionService
    {
        private static Thread thread;
        private static int intervalMs = 60000;

        /// <summary>
        /// Starts the background thread once; it needs no printer, only the database.
        /// </summary>
        public static void ThreadControlPresenzaAzione()
        {
            // Only a live thread blocks a new start, so a call made while the loop runs does
            // nothing.
            if (thread != null && thread.IsAlive)
                return;
            thread = new Thread(() =>
            {
                while (true)
                {
                    // An exception in a cycle, such as an unreachable server or an unreadable
                    // reply, is logged and the loop goes on, so a failing cycle does not end the
                    // thread.
                    try
                    {
                        sendActionOutcomes();
                    }
                    catch (Exception ex)
                    {
                        AppLog.LogMessageOnFile(ex);
                    }
                    // The first cycle runs at once, and each later one starts 60000 ms after the
                    // previous one ended.
                    Thread.Sleep(intervalMs);
                }
            });
            // As a background thread it does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        private static void sendActionOutcomes()
        {
            DBSqliteManager dbs = new DBSqliteManager();
            List<int> idList;
            try
            {
                // The ids are read on one short connection; each action is loaded below on a new
                // connection of its own.
                idList = dbs.getRemoteControlNotSentToServer();
            }
            finally
            {
                dbs.closeConn();
            }
            for (int i = 0; i < idList.Count; i++)
            {
                RemoteControlUpdateAction action;
                dbs = new DBSqliteManager();
                try
                {
                    action = dbs.getRemoteControlUpdateActionById(idList[i]);
                }
                finally
                {
                    dbs.closeConn();
                }
                int status = action.getStatusId();
                // Only the four outcome statuses go on; pending ones, such as 2 (sent by server)
                // or 5 (firmware downloaded), are skipped on this cycle.
                if (status != RemoteControlSettings.REMOTE_ACTION_STATUS_OK && status != RemoteControlSettings.REMOTE_ACTION_STATUS_WARNING &&
                    status != RemoteControlSettings.REMOTE_ACTION_STATUS_ERROR && status != RemoteControlSettings.REMOTE_ACTION_STATUS_ABORT)
                    continue;

                // This is the same host choice as CensusFunction.getHost; the base URL ends with
                // '/', so the path is appended directly.
                string host = GlobalLibConst.ENVIRONMENT == EnvironmentEnum.Production ? RemoteControlSettings.SERVER_PATH_PROD : RemoteControlSettings.SERVER_PATH_TEST;
                // The whole action goes as the body, with every public property. An exception here
                // ends the whole cycle, so the ids after this one wait for the next cycle.
                RemoteControlResponse resMsg = JsonConvert.DeserializeObject<RemoteControlResponse>(RemoteControlFunction.postRequest(host + "RemoteControl/UpdateActionStatus", JsonConvert.SerializeObject(action)));
                AppLog.LogMessageOnFile("Esito azione " + action.getId() + " inviato al server: " + resMsg.getRowsUpdateCount());
                // Exactly 1 means the server stored this outcome; any other count leaves the
                // action unsent.
                if (resMsg.getRowsUpdateCount() == 1)
                {
                    dbs = new DBSqliteManager();
                    try
                    {
                        dbs.updateRemoteControlActionItemToServer(action.getId(), 1);
                    }
                    finally
                    {
                        dbs.closeConn();
                    }
                }
            }
        }
    }
}
