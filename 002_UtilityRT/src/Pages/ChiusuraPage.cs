/*
 * Drives the printer's fiscal closure and the tasks that follow it from one page. On construction
 * a SQLite preference sets the print-ticket checkbox, and each click on the box writes its value
 * back. Closure runs ZSplash on a BackgroundWorker behind a wait dialog, guarded by the closing
 * flag. When the closure result reports an available firmware update, the user can start it; its
 * progress drives a loading dialog, and its outcome is written to the remote-control action record
 * in SQLite. A connection test runs a census with fixed dummy parameters, and printTicket sends
 * rows of a non-fiscal document to the printer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using UtilityRT.Message;
using UtilityRT.Utils;
using UtilityRTLib;
using UtilityRTLib.Db;
using UtilityRTLib.Enum;
using UtilityRTLib.RemoteControl;
using UtilityRTLib.Utils;

namespace UtilityRT.Pages
{
    public partial class ChiusuraPage : Page
    {
        /// <summary>
        /// Guards against a second closure starting while one is running. It is cleared on the
        /// ea.Error path and at the very end of the completed handler, after the optional firmware
        /// prompt.
        /// </summary>
        private bool closing = false;
        /// <summary>
        /// Filled from the errorDescription of a closure result that reports an update, and reused
        /// in the success toast of doUpgradeFW.
        /// </summary>
        private string newFwVersion;

        public ChiusuraPage()
        {
            InitializeComponent();

            // The preference is read once at construction, and the connection is closed right
            // away.
            DBSqliteManager db = new DBSqliteManager();
            bool dllCloseTicket = db.getPreferenceBool(DBPreferences.DllCloseTicket);
            db.closeConn();

            cbPrintTicket.IsChecked = dllCloseTicket;
        }

        private void OpenConnect_Click(object sender, RoutedEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            WaitOperation wo = new WaitOperation();

            var worker = new System.ComponentModel.BackgroundWorker();

            worker.DoWork
            += (snd, ea) =>
            {
                //Perform Censimento with fake parameters
                AEResponse response = new AEResponse();
                // Runs the census call with fixed dummy values only to test the connection, then
                // reports success or failure without keeping any result.
                response = GlobalConst.printer.performFakeCensimento("123", "123");
                ea.Result = response;
            };

            worker.RunWorkerCompleted
            += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();
                this.Focus();
                AEResponse resp = ea.Result as AEResponse;
                if (resp.containsErrors())
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Test Connessione Fallito", resp.errorDescription, resp.errorCode);
                else
                    Toast.Show(Window.GetWindow(this), "Test connessione eseguito con successo.", 3000);

            };

            worker.RunWorkerAsync();
            wo.Show(mainWindow);
        }

        private void Chiusura_Click(object sender, RoutedEventArgs e)
        {
            if (closing)
                return;
            closing = true;

            Window mainWindow = Window.GetWindow(this);
            WaitOperation wo = new WaitOperation();

            var worker = new System.ComponentModel.BackgroundWorker();

            worker.DoWork
            += (snd, ea) =>
            {
                AEResponse response = new AEResponse();
                // A new ZSplash is created for each closure, inside DoWork, so the closure work
                // runs off the UI thread.
                ZSplash zSplash = new ZSplash(GlobalConst.printer, 0, 0, EnvironmentEnum.ENVIRONMENT_DAEMON_RT);
                response = zSplash.initZSplash();
                ea.Result = response;
            };

            worker.RunWorkerCompleted
            += (snd, ea) =>
            {
                wo.CloseDialog();
                wo.DisposeDialog();
                this.Focus();
                // Error must be checked before Result, because BackgroundWorker makes reading
                // Result throw when DoWork ended with an exception.
                if (ea.Error != null)
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Chiusura Fallita", ea.Error.Message, "");
                    closing = false;
                    return;
                }
                AEResponse resp = ea.Result as AEResponse;
                // On failure the message shows spoolCounter, the number of closures still queued.
                if (resp.containsErrors())
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Chiusura Fallita\nCi sono " + resp.spoolCounter + " Chiusure in coda", resp.errorDescription, resp.errorCode);
                else
                    Toast.Show(Window.GetWindow(this), "Chiusura eseguita con successo.", 3000);

                // The update check runs whether or not the closure reported errors, and the
                // version shown to the user is taken from errorDescription.
                if (resp.containsUpdate())
                {
                    newFwVersion = resp.errorDescription;
                    String text = "E' stata trovata una nuova versione del Firmware della stampante" + "\n" + "Si desidera installare la versione " + newFwVersion + "?";
                    String title = "Aggiornamento Firmware";
                    CustomMessageResult result = CustomMessage.ShowYesNo(Window.GetWindow(this), title, text);
                    if (result == CustomMessageResult.Yes)
                        doUpgradeFW();
                }

                closing = false;
            };

            worker.RunWorkerAsync();
            wo.Show(mainWindow);
        }

        private void doUpgradeFW()
        {
            Window mainWindow = Window.GetWindow(this);
            LoadingOperation lo = new LoadingOperation(mainWindow);

            var worker = new System.ComponentModel.BackgroundWorker();
            // Needed so the worker handed to PerformFwLocalUpdate can call ReportProgress; without
            // it, BackgroundWorker throws InvalidOperationException.
            worker.WorkerReportsProgress = true;

            // Created outside the lambdas so DoWork and the completed handler share one instance;
            // the handler reads its remote-control action id to record the outcome.
            ZSplash zSplash = new ZSplash(GlobalConst.printer, 0, 0, EnvironmentEnum.ENVIRONMENT_DAEMON_RT);

            worker.DoWork
            += (snd, ea) =>
            {
                AEResponse response = new AEResponse();
                response = zSplash.PerformFwLocalUpdate(worker);
                ea.Result = response;
            };

            worker.RunWorkerCompleted
            += (snd, ea) =>
            {
                lo.Close();
                this.Focus();
                
                AEResponse resp = ea.Result as AEResponse;
                resp.signatureValid = true; //already checked into zSplash

                if (resp.containsErrors())
                {
                    // Errors about host resolution or sending receipts are stored as WARNING with
                    // an empty message. All other errors are stored as ERROR with a message that
                    // starts with "errore_upgrade: " and adds printerErrorMessage when that is
                    // non-empty, for example "errore_upgrade: X"; when it is null or empty, the
                    // prefix is stored alone.
                    if (resp.errorDescription.Contains("Unable to resolve host")
                    || resp.errorDescription.Contains("Errore Invio corrispettivi"))
                    {
                        DBSqliteManager dbSqliteManager = new DBSqliteManager();
                        dbSqliteManager.updateRemoteControlActionItem(zSplash.getRemoteControlActionData().getId(), RemoteControlSettings.REMOTE_ACTION_STATUS_WARNING, "");
                        dbSqliteManager.closeConn();

                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "ATTENZIONE", "Aggiornamento non installato", resp.errorDescription, resp.errorCode);
                    }
                    else
                    {
                        string remoteErrorMessage = "errore_upgrade: ";
                        if (resp != null && resp.printerErrorMessage != null && !resp.printerErrorMessage.Equals(""))
                        {
                            remoteErrorMessage += resp.printerErrorMessage;
                        }

                        DBSqliteManager dbSqliteManager = new DBSqliteManager();
                        dbSqliteManager.updateRemoteControlActionItem(zSplash.getRemoteControlActionData().getId(), RemoteControlSettings.REMOTE_ACTION_STATUS_ERROR, remoteErrorMessage);
                        dbSqliteManager.closeConn();

                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "ERRORE", "Aggiornamento Fallito", resp.errorDescription, resp.errorCode);
                    }

                }
                else
                {
                    //aggiorno azione su sqllite
                    DBSqliteManager dbSqliteManager = new DBSqliteManager();
                    dbSqliteManager.updateRemoteControlActionItem(zSplash.getRemoteControlActionData().getId(), RemoteControlSettings.REMOTE_ACTION_STATUS_OK, "");
                    dbSqliteManager.closeConn();

                    Toast.Show(Window.GetWindow(this), "Aggiornamento Firmware completato, stampante aggiornata alla versione " + newFwVersion, 3000);
                }
            };

            // ProgressChanged runs on the UI thread and moves the bar for every value; the values
            // 98, 99 and 100 also change the label text.
            worker.ProgressChanged += (snd, ea) =>
            {
                lo.setProgeress(ea.ProgressPercentage);
                if(ea.ProgressPercentage == 98)
                    lo.setText("Riavvio stampante in corso");
                else if(ea.ProgressPercentage == 99)
                    lo.setText("Invio intervento Tecnico");
                else if(ea.ProgressPercentage == 100)
                    lo.setText("Fine");
            };

            worker.RunWorkerAsync();
            // The worker is started first, then the loading dialog is shown; the completed handler
            // closes it.
            lo.ShowDialog();
        }

        private void printTicket(string message, string subtitle)
        {
            printTicket(message, subtitle, "");
        }

        /// <summary>
        /// The message is printed in rows tagged 4 and the subtitle in rows tagged 1. Each is
        /// followed by "100", a row of style 1 and length 00. The third line is sent as a single
        /// row of style 1, and only when it is not empty.
        /// </summary>
        private void printTicket(string message, string subtitle, string thirdLine)
        {

            GlobalConst.printer.sendCommand(CommandList.CMD_OPEN_NF_COUPON);
            // Long text is sent in chunks of 44 characters tagged with length 44; the remainder,
            // up to 44 characters, is sent with its real length as two digits, e.g. 50 characters
            // give one 44-character row plus a row tagged 06.
            while (message.Length > 44)
            {
                string morsel = message.Substring(0, 44);
                message = message.Substring(44);
                GlobalConst.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "444" + morsel);
            }

            GlobalConst.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "4" + String.Format("{0:D2}", message.Length) + message);
            Thread.Sleep(50);
            GlobalConst.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "100");
            Thread.Sleep(50);

            // The subtitle is split the same way as the message, with 44-character rows tagged
            // 144.
            while (subtitle.Length > 44)
            {
                string morsel = subtitle.Substring(0, 44);
                subtitle = subtitle.Substring(44);
                GlobalConst.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "144" + morsel);
            }

            GlobalConst.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "1" + String.Format("{0:D2}", subtitle.Length) + subtitle);
            Thread.Sleep(50);
            GlobalConst.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "100");

            if (!thirdLine.Equals(""))
            {
                Thread.Sleep(50);
                GlobalConst.printer.sendCommand(CommandList.CMD_PRINT_NF_ROW + "1" + String.Format("{0:D2}", thirdLine.Length) + thirdLine);
            }

            Thread.Sleep(50);
            GlobalConst.printer.sendCommand(CommandList.CMD_CLOSE_NF_DOC);
        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {
            // The lottery runs directly on the UI thread, with no worker or wait dialog.
            LotterySplash ls = new LotterySplash(GlobalConst.printer, 0);
            ls.doLottery();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            DBSqliteManager db = new DBSqliteManager();
            // IsChecked is a nullable bool, so it is stored as the text "True" or "False", or as
            // an empty string when null. The constructor reads it back with getPreferenceBool.
            db.setPreference(DBPreferences.DllCloseTicket, cbPrintTicket.IsChecked.ToString());
            db.closeConn();
        }
    }
}
