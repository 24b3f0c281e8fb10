/*
 * Shows the stored history of remote firmware-update actions and lets the user clear it, abort
 * pending actions, push the printer's remote status to the server, or install a firmware file from
 * disk. Each database read or write creates its own DBSqliteManager and closes the connection
 * before returning. The ObservableCollection UpgradeList, exposed through List with the page as
 * DataContext, is cleared and refilled after each change and whenever the page becomes visible. A
 * local update first requires a closed day and both technician fields, then reads the file and
 * confirms the decoded version. It then runs the printer update on a BackgroundWorker while a
 * modal progress window is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.ComponentModel;
using System.IO;
using System.Collections.ObjectModel;
using UtilityRT.Log;
using UtilityRT.Message;
using UtilityRT.Utils;

using UtilityRTLib;

using UtilityRTLib.Utils;
using UtilityRTLib.RemoteControl;
using Microsoft.Win32;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per GestioneFirmwarePage.xaml
    /// </summary>
    public partial class GestioneFirmwarePage : Page
    {               
        /// <summary>
        /// Never read or written.
        /// </summary>
        private RemoteControlUpdateAction singleUpdate = new RemoteControlUpdateAction();
        /// <summary>
        /// Backs the List property used by the bindings; in this page it is only appended to by
        /// fillListView and emptied by refreshListView, so the view follows it through
        /// collection-change notifications.
        /// </summary>
        public ObservableCollection<RemoteControlUpdateAction> UpgradeList = new ObservableCollection<RemoteControlUpdateAction>();

        public GestioneFirmwarePage()
        {
            InitializeComponent();
            // Loads the rows once at construction; later reloads go through refreshListView.
            fillListView();
        }

        private void fillListView() 
        {            
            // Appends every stored action to UpgradeList without clearing it first, so a caller
            // that reloads must clear the collection beforehand or rows appear twice. The
            // connection is closed before the UI collection is touched.
            DBSqliteManager sqliteRef = new DBSqliteManager();
            List<RemoteControlUpdateAction> allActions = sqliteRef.getRemoteControlActionList();
            sqliteRef.closeConn();
            foreach (var act in allActions)
            {
                UpgradeList.Add(act);
            }
            
            // Making the page its own DataContext lets bindings resolve the List property; it is
            // reassigned to the same object on every fill.
            this.DataContext = this;
        }

        private void refreshListView(object sender, RoutedEventArgs e)
        {
            if (UpgradeList != null)
            {
                // Clearing before refilling keeps each action listed once; the sender and event
                // arguments are not used, which is why other handlers call it with nulls.
                UpgradeList.Clear();
                fillListView();
            }
        }

        public ObservableCollection<RemoteControlUpdateAction> List
        {
            get
            {
                return UpgradeList;
            }
        }

        private void Sincronizza_Click(object sender, RoutedEventArgs e)
        {
            // Reads the printer's current remote-control status and forwards it to the server; a
            // null status is reported by PerformUpdateServerRTStatus, not here.
            RemoteControlFunction rcf = new RemoteControlFunction(GlobalConst.printer);
            RemoteControlDeviceStatus actualStatus = rcf.getPrinterRemoteStatus();
            PerformUpdateServerRTStatus(actualStatus);            
        }

        private void CancellaDB_Click(object sender, RoutedEventArgs e)
        {
            // The list is refreshed after the dialog whatever the answer, so choosing No still
            // reloads from the database.
            switch (CustomMessage.ShowYesNo(Window.GetWindow(this), "Cancellazione dati", 
                "Si desidera confermare il comando?\nCosì facendo tutti i dati storici degli aggiornamenti Firmware verranno cancellati."))
            {
                case CustomMessageResult.Yes:
                    toKeyDeletegetRemoteControlActionList();
                    break;
                case CustomMessageResult.No:
                    break;
            }
            refreshListView(null, null);
        }

        private void toKeyDeletegetRemoteControlActionList()
        {
            DBSqliteManager sqliteRef = new DBSqliteManager();
            // Removes all stored actions in one call, so the history cannot be partly cleared from
            // this page.
            sqliteRef.deleteAllRemoteControlActions();
            sqliteRef.closeConn();
        }

        private void EliminaPendenti_Click(object sender, RoutedEventArgs e)
        {
            switch (CustomMessage.ShowYesNo(Window.GetWindow(this), "Cancellazione dati", 
                "Si desidera confermare il comando?\nCosì facendo tutti i comandi pendenti verranno annullati e cancellati."))
            {
                case CustomMessageResult.Yes:
                    toKeyRejectPendingRemoteControlActionList();
                    break;
                case CustomMessageResult.No:
                    break;
            }
            refreshListView(null, null);
        }

        private void toKeyRejectPendingRemoteControlActionList()
        {
            DBSqliteManager sqliteRef = new DBSqliteManager();
            // One connection serves the id query and every update; each pending id gets the abort
            // status with the text "Deleted by User". With no pending actions the loop does
            // nothing and the connection is just closed.
            List<int> pendingActions = sqliteRef.getRemoteControlPendingActionIdList();
            for (int cc = 0; cc < pendingActions.Count; cc++)
            {
                sqliteRef.updateRemoteControlActionItem(pendingActions[cc], RemoteControlSettings.REMOTE_ACTION_STATUS_ABORT,
                    "Deleted by User");
            }
            sqliteRef.closeConn();
        }

        private void listViewFW_Selected(object sender, SelectionChangedEventArgs e)
        {

        }

        private void PerformUpdateServerRTStatus(RemoteControlDeviceStatus status)
        {
            RemoteControlFunction rcf = new RemoteControlFunction(GlobalConst.printer);
            // A null status means the printer could not be read; it gets its own error message and
            // the server call is skipped.
            if (status != null)
            {                
                RemoteControlResponse resp_stat = rcf.callServerPrinterSer(status);                
                // Any nonzero code raises the error dialog; codes from 8000 to 8099 also pass the
                // next test, so for them the user sees both the error and the sent/not-sent toast.
                if (resp_stat.getErrorCode() != 0)
                {
                    CustomMessage.Show(Window.GetWindow(this),
                        CustomMessage.ERROR, "Errore", "Errore di invio dello stato della stampante", resp_stat.getErrorDescription(), resp_stat.getErrorCode().ToString());
                }

                if (resp_stat.getErrorCode() == 0 ||
                    (resp_stat.getErrorCode() >= 8000 && resp_stat.getErrorCode() < 8100))
                {
                    // "SI" appears only when the server reports exactly one updated row; zero or
                    // several rows both give "NO". The same text is written to the log file.
                    Toast.Show(Window.GetWindow(this), 
                        String.Format("Stato inviato al server: {0}", resp_stat.getRowsUpdateCount() == 1 ? "SI" : "NO"), 
                        3000);
                    AppLog.LogMessageOnFile(String.Format("Stato inviato al server: {0}", resp_stat.getRowsUpdateCount() == 1 ? "SI" : "NO"));
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), 
                        CustomMessage.ERROR, "Errore", "Impossibile recuperare lo stato dalla stampante");
            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reloads each time the page is shown so changes made while it was hidden appear;
            // hiding the page does nothing.
            if (this.IsVisible)
            {
                refreshListView(null, null);
            }
        }

        private void LocalUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The update proceeds only with the day closed and both the technician fiscal code and
            // the lab VAT number non-empty; the fields are compared as typed, without trimming.
            bool dayOpen = GlobalConst.printer.checkDayOpen();
            String fCode = CodiceFiscaleTecnico.Text;
            String pIva = PivaLab.Text;

            if (dayOpen)
            {
                CustomMessage.Show(Window.GetWindow(this),
                    CustomMessage.WARNING, "Attenzione", "E' necessario effettuare prima una chiusura");
                return;
            }
            else if (!dayOpen && (!fCode.Equals("")) && (!pIva.Equals("")))
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "LSZ File (*.LSZ)|*.LZS";
                bool? result = dlg.ShowDialog();

                if (result == true)
                {
                    FileInfo fi = new FileInfo(dlg.FileName);

                    long numBytes = fi.Length;
                    byte[] arr = null;

                    // A read failure shows the exception message and stops before the printer is
                    // asked to verify the file.
                    try
                    {
                        arr = new byte[numBytes];
                        arr = File.ReadAllBytes(dlg.FileName);
                    }
                    catch (Exception ea)
                    {
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Impossibile effettuare l'aggiornamento", ea.Message, "");
                        return;
                    }

                    // The version comes back as one decimal number with two digits per part: 10203
                    // gives v1 = 1, v2 = (10203 - 10000) / 100 = 2 and v3 = 10203 - 10000 - 200 =
                    // 3, shown as 01.02.03.
                    long fw_version = GlobalConst.printer.verifyUpgFileVersion(arr);
                    int v1 = (int)(fw_version / 10000);
                    int v2 = (int)((fw_version - (v1 * 10000)) / 100);
                    int v3 = (int)(fw_version - (v1 * 10000) - (v2 * 100));

                    if (CustomMessage.ShowYesNo(Window.GetWindow(this),
                    "Aggiornamento Firmware", String.Format("Vuoi installare la versione {0:00}.{1:00}.{2:00}?", v1, v2, v3)) == CustomMessageResult.No)
                    {
                        return;
                    }

                    Window owner = Window.GetWindow(this);
                    LoadingOperation lo = new LoadingOperation(owner);

                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.WorkerReportsProgress = true;
                    ZSplash zSpl = new ZSplash(GlobalConst.printer, 0, 0, UtilityRTLib.Enum.EnvironmentEnum.NONE);
                    // Runs on a worker thread and uses only the captured file name and field
                    // values, not the controls; the worker is passed on so PerformFwUpdate can
                    // report progress.
                    backgroundWorker.DoWork += (snd, ea) =>
                    {
                        AEResponse performUpdate = new AEResponse();
                        performUpdate = zSpl.PerformFwUpdate(backgroundWorker, dlg.FileName, fCode, pIva);
                        ea.Result = performUpdate;
                    };

                    backgroundWorker.RunWorkerCompleted += (snd, ea) =>
                    {
                        lo.Close();
                        this.Focus();

                        // An exception thrown in DoWork arrives as ea.Error, and reading ea.Result
                        // in that case would rethrow it, hence the early return.
                        if (ea.Error != null)
                        {
                            CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Impossibile effettuare l'aggiornamento", ea.Error.Message, "");
                            return;
                        }
                        AEResponse performUpdate = (ea.Result as AEResponse);
                        performUpdate.signatureValid = true;

                        if (performUpdate.containsErrors())
                        {
                            // Errors mentioning host resolution or the takings submission are
                            // shown as a connection failure with the "warning_upgrade: " prefix.
                            // All others get "errore_upgrade: " plus the printer's message when
                            // one is present. Both show the HTTP response code.
                            if (performUpdate.errorDescription.Contains("Unable to resolve host") || 
                                performUpdate.errorDescription.Contains("Errore Invio corrispettivi"))
                            {
                                String err_message = "warning_upgrade: ";
                                err_message += performUpdate.errorDescription;
                                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Aggiornamento Fallito, connessione non riuscita", err_message, performUpdate.httpRespCode.ToString());
                            }
                            else
                            {
                                String err_message = "errore_upgrade: ";
                                if (performUpdate != null && performUpdate.printerErrorMessage != null && !performUpdate.printerErrorMessage.Equals(""))
                                {
                                    err_message = err_message + performUpdate.printerErrorMessage;
                                }
                                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Impossibile effettuare l'aggiornamento", err_message, performUpdate.httpRespCode.ToString());
                            }
                        }
                        else
                        {
                            Toast.Show(Window.GetWindow(this), String.Format("Aggiornamento Firmware completato, stampante aggiornata alla versione {0:00}.{1:00}.{2:00}", v1, v2, v3), 4500);
                        }
                    };

                    // Progress is mirrored onto the bar; 98, 99 and 100 also switch the caption to
                    // the restart, technician-report and finish phases.
                    backgroundWorker.ProgressChanged += (snd, ea) =>
                    {
                        lo.setProgeress(ea.ProgressPercentage);
                        if (ea.ProgressPercentage == 98)
                        {
                            lo.setText("Riavvio stampante in corso");
                        }
                        else if (ea.ProgressPercentage == 99)
                        {
                            lo.setText("Invio intervento Tecnico");
                        }
                        else if (ea.ProgressPercentage == 100)
                        {
                            lo.setText("Fine");
                        }
                    };
                    // The worker starts before ShowDialog because ShowDialog blocks this handler
                    // until lo.Close() runs in the completion handler; the modal loop keeps
                    // dispatching the progress and completion events meanwhile.
                    backgroundWorker.RunWorkerAsync();
                    lo.ShowDialog();
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this),
                    CustomMessage.WARNING, "Attenzione", "E' necessario inserire il Codice fiscale del tecnico e la partita iva del laboratorio");
            }
        }
    }
}
