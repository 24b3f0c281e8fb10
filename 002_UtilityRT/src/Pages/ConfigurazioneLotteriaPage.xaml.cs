/*
 * Runs a WPF page that configures the receipt lottery services on the printer in
 * GlobalConst.printer. It activates them now or on a date, deactivates them, sets the lottery
 * code, forces a send of spooled data, exports pending receipts, and prints or deletes reports
 * over closure and receipt ranges. Most printer actions first check isConnected and show an error
 * message otherwise. State comes from a LotterySplash object that initLottery rebuilds whenever
 * the page becomes visible, and from the local SQLite store, which holds the spool counters and
 * the send-after-close preference; each database access opens a DBSqliteManager and closes it
 * straight after. Long operations run on a BackgroundWorker behind a WaitOperation dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UtilityRTLib;
using UtilityRT.Utils;
using System.ComponentModel;
using UtilityRT.Message;
using UtilityRTLib.Utils;
using UtilityRTLib.ResponseApi;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per ConfigurazioneLotteriaPage.xaml
    /// </summary>
    public partial class ConfigurazioneLotteriaPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Replaced by initLottery each time the page becomes visible, so every handler works with
        /// the instance from the last time the page was shown.
        /// </summary>
        private LotterySplash lottery;
        /// <summary>
        /// Written by the ForceSend worker thread and read by its completion handler once the
        /// worker has finished.
        /// </summary>
        private LotteryResponse response;
        /// <summary>
        /// Reused by initLottery and cbCloseSendClick; each of them assigns a new manager and
        /// closes its connection before returning.
        /// </summary>
        private DBSqliteManager db;

        public ConfigurazioneLotteriaPage()
        {
            // The XAML controls are built and the lottery set up only when the lottery firmware
            // flag is on; otherwise InitializeComponent is skipped and the page has no content.
            if (GlobalConst.isLotteryFW)
            {
                InitializeComponent();
                initLottery();
            }
        }

        private void initLottery()
        {
            // The lottery object is always created, since the buttons use it once the printer is
            // reachable; the checkbox state is set up only while the printer is connected.
            lottery = new LotterySplash(GlobalConst.printer, 0);
            if (GlobalConst.printer.isConnected())
            {
                db = new DBSqliteManager();
                cbCloseSend.IsChecked = db.getLotterySendAfter();
                db.closeConn();
                // setWaiting ignores its arguments, so it is called directly with nulls to refresh
                // the counters. updateLotteryActivationCommad then aligns the schedule checkbox,
                // date picker and button caption with the printer's state.
                setWaiting(null, null);
                updateLotteryActivationCommad();
            }
        }

        private void SetCode(object sender, RoutedEventArgs e)
        {
            // The text box content is passed to the printer as typed, with no check here.
            lottery.setLotteryCode(LotteryCode.Text);
        }

        private void setWaiting(object sender, RoutedEventArgs e)
        {
            // Two spool counts are read, one per state, each through its own short-lived
            // connection: TMP_WROTE fills txtWaiting and TO_SEND fills txtPacked.
            DBSqliteManager db = new DBSqliteManager();
            int size = db.getCountLotteryRemoteSpool(UtilityRTLib.Dao.LotterySpoolItem.TMP_WROTE);
            db.closeConn();

            txtWaiting.Text = size.ToString();

            DBSqliteManager db2 = new DBSqliteManager();
            size = db2.getCountLotteryRemoteSpool(UtilityRTLib.Dao.LotterySpoolItem.TO_SEND);
            db2.closeConn();

            txtPacked.Text = size.ToString();
        }

        private void LotteryActivation(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {

                APIReadResponse res;

                // Both queries return bool?, and null means the printer state could not be read.
                // Only a definite false for isEnable leads to activation; null falls through to
                // the final error branch.
                bool? isEnable = lottery.isLotteryEnable();
                bool? isProgrammed = lottery.isLotteryProgrammed();
                if (isEnable == true)
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "I servizi della lotteria dello scontrino risultano già attivi");
                }
                else if (isEnable == false)
                {
                    // When an activation is already scheduled, the user must confirm moving it to
                    // now. On No, the controls are refreshed to the scheduled date and nothing is
                    // sent.
                    if (isProgrammed == true && CustomMessage.ShowYesNo(Window.GetWindow(this), "Attenzione!", "L'attivazione risulta programmate per il "+lottery.getActivationDateString()+"\nAttivare la lotteria ora?") == CustomMessageResult.No)
                    {
                        updateLotteryActivationCommad();
                        return;
                    }
                    // Confirming an already scheduled activation activates now; otherwise the
                    // checkbox decides between immediate and scheduled activation. The same
                    // choice picks the toast text after success.
                    bool activateNow = isProgrammed == true || cbAttProg.IsChecked == false;
                    if (activateNow)
                        res = lottery.LotteryActivation();
                    else {
                        // The printer takes the scheduled date as "ddMMyy", so 5 March 2024 is
                        // sent as "050324". With no date picked the user is asked for one.
                        if (dpAttProg.SelectedDate == null)
                        {
                            CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "Selezionare la data di attivazione");
                            return;
                        }
                        string date = dpAttProg.SelectedDate.Value.ToString("ddMMyy");
                        res = lottery.lotteryActivationDate(date);
                    }
                    // errorCode 0 is success; any other value shows the printer's description and
                    // code in the error dialog.
                    if (res.errorCode == 0)
                    {
                        if (activateNow)
                        {
                            Toast.Show(Window.GetWindow(this), "Servizi della lotteria dello scontrino ATTIVATI", 3000);
                        }
                        else
                        {
                            Toast.Show(Window.GetWindow(this), "Servizi della lotteria dello scontrino PROGRAMMATI", 3000);
                        }
                    }
                    else
                    {
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Programmazione fallita", res.errorDesc, res.errorCode+"");
                    }
                }
                else
                {
                    // Reached only when isLotteryEnable returned null.
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Non è stato possibile recuperare lo stato dei servizi della lotteria dello scontrino");
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private void LotteryDisactivation(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                APIReadResponse res;

                bool? isEnable = lottery.isLotteryEnable();
                bool? isProgrammed = lottery.isLotteryProgrammed();
                // Deactivation is sent when the services are either active or scheduled, so it
                // also cancels a pending scheduled activation. On success the controls are reset
                // from the printer's new state.
                if (isEnable == true || isProgrammed == true)
                {
                    res = lottery .LotteryDisactivation();
                    if (res.errorCode == 0)
                    {
                        Toast.Show(Window.GetWindow(this), "Servizi della lotteria dello scontrino DISATTIVATI", 3000);
                        updateLotteryActivationCommad();
                    }
                    else
                    {
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Disattivazione fallita", res.errorDesc, res.errorCode + "");
                    }
                }
                else if (isEnable == false && isProgrammed == false)
                {
                    // Shown only when both queries gave a definite false. Any other mix, such as
                    // one null with no true, goes to the error below.
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "I servizi della lotteria dello scontrino non risultano attivi");
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Non è stato possibile recuperare lo stato dei servizi della lotteria dello scontrino");
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private void ForceSend(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                // The parent window is taken on the UI thread before the worker starts, because
                // the wait dialog needs it as its owner.
                Window parent = Window.GetWindow(this);
                WaitOperation wo = new WaitOperation();
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                // forceSend runs on the worker thread so the UI stays responsive while the wait
                // dialog is open. Its result is kept in the response field, and the completion
                // handler reports a failed send.
                backgroundWorker.DoWork += (snd, ea) =>
                {
                    response = new AEResponse();
                    response = lottery.forceSend();
                };
                backgroundWorker.RunWorkerCompleted += (snd, ea) =>
                {
                    wo.CloseDialog();
                    wo.DisposeDialog();
                    this.Focus();
                    // ea.Error is set when forceSend throws on the worker thread; in that case the
                    // response field is not read.
                    if (ea.Error != null)
                    {
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Invio fallito", ea.Error.Message, "");
                        return;
                    }
                    // containsErrors and the error description and code come from the AEResponse
                    // returned by forceSend. A send with no errors shows nothing.
                    AEResponse resp = response as AEResponse;
                    if (resp.containsErrors())
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Invio fallito", resp.errorDescription, resp.errorCode);
                };
                backgroundWorker.RunWorkerAsync();
                // The worker is started before the wait dialog is shown; only the completion
                // handler closes and disposes the dialog.
                wo.Show(parent);
            }
            else
            {
                CustomMessage.Show (Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private void cbCloseSend_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void cbCloseSend_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }
        private void cbCloseSendClick (object sender, RoutedEventArgs e) {
            db = new DBSqliteManager();
            // Persists the checkbox state straight to the database on each click; initLottery
            // reads it back when the page is shown again.
            db.updLotterySendAfter(cbCloseSend.IsChecked.Value);
            db.closeConn();
        }

        private void cbAttProg_Click(object sender, RoutedEventArgs e)
        {
            // Shows the date picker and switches the activation button caption to the scheduled
            // wording. Hidden keeps the picker's layout space, so the page does not shift.
            if (cbAttProg.IsChecked == true)
            {
                dpAttProg.Visibility = Visibility.Visible;
                txtBtAttLott.Text = "ATTIVAZIONE LOTTERIA PROGRAMMATA";
            }
            else
            {
                dpAttProg.Visibility = Visibility.Hidden;
                txtBtAttLott.Text = "ATTIVAZIONE LOTTERIA";
            }
        }

        private void ReportAccettati(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                // All four range boxes must hold digits before any command is built. An empty or
                // blank box fails IsAllDigits and brings up the warning instead.
                if (IsAllDigits(closeDa.Text) && IsAllDigits(closeA.Text) && IsAllDigits(ticketDa.Text) && IsAllDigits(ticketA.Text))
                {
                    int fromClose = int.Parse(closeDa.Text);
                    int toClose = int.Parse(closeA.Text);
                    int fromTicket = int.Parse(ticketDa.Text);
                    int toTicket = int.Parse(ticketA.Text);

                    // Each number is padded to at least four digits after the command prefix.
                    // Closures 1–10 and receipts 1–50 give the prefix followed by
                    // "0001001000010050".
                    string cmd = String.Format("{0}{1:D4}{2:D4}{3:D4}{4:D4}", CommandList.CMD_LOTTERY_REPORT_ACCEPTED, fromClose, toClose, fromTicket, toTicket);
                    // Only failures are reported; a successful report gets no toast.
                    APIReadResponse res = GlobalConst.printer.sendCommandAndResponse(cmd);
                    if (res.errorCode != 0)
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore stampante", res.errorDesc, res.errorCode+"");
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "E' possibile inserire solo numeri");
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private void ReportSospesi(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                if (IsAllDigits(closeDa.Text) && IsAllDigits(closeA.Text) && IsAllDigits(ticketDa.Text) && IsAllDigits(ticketA.Text))
                {
                    int fromClose = int.Parse(closeDa.Text);
                    int toClose = int.Parse(closeA.Text);
                    int fromTicket = int.Parse(ticketDa.Text);
                    int toTicket = int.Parse(ticketA.Text);

                    // Same range layout and checks as the accepted report, with the
                    // suspended-receipts command prefix.
                    string cmd = String.Format("{0}{1:D4}{2:D4}{3:D4}{4:D4}", CommandList.CMD_LOTTERY_REPORT_SUSPENDED, fromClose, toClose, fromTicket, toTicket);
                    APIReadResponse res = GlobalConst.printer.sendCommandAndResponse(cmd);
                    if (res.errorCode != 0)
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore stampante", res.errorDesc, res.errorCode+"");
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "E' possibile inserire solo numeri");
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private void ReportRifiutati(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                if (IsAllDigits(closeDa.Text) && IsAllDigits(closeA.Text) && IsAllDigits(ticketDa.Text) && IsAllDigits(ticketA.Text))
                {
                    int fromClose = int.Parse(closeDa.Text);
                    int toClose = int.Parse(closeA.Text);
                    int fromTicket = int.Parse(ticketDa.Text);
                    int toTicket = int.Parse(ticketA.Text);

                    // Same range layout and checks as the accepted report, with the
                    // rejected-receipts command prefix.
                    string cmd = String.Format("{0}{1:D4}{2:D4}{3:D4}{4:D4}", CommandList.CMD_LOTTERY_REPORT_REJECTED, fromClose, toClose, fromTicket, toTicket);
                    APIReadResponse res = GlobalConst.printer.sendCommandAndResponse(cmd);
                    if (res.errorCode != 0)
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore stampante", res.errorDesc, res.errorCode+"");
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "E' possibile inserire solo numeri");
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private bool IsAllDigits(string s)
        {
            // The text is trimmed first, so " 12 " passes. The second condition rejects empty or
            // blank input, because All returns true on an empty sequence; "" and "   " both yield
            // false.
            return s.Trim().All(char.IsDigit) && !s.Trim().All(char.IsWhiteSpace);
        }

        private void updateLotteryActivationCommad()
        {
            // Only a definite true selects the scheduled layout; false or null resets the
            // checkbox, caption and picker to immediate activation.
            if (lottery.isLotteryProgrammed() == true)
            {
                dpAttProg.Visibility = Visibility.Visible;
                txtBtAttLott.Text = "ATTIVAZIONE LOTTERIA PROGRAMMATA";
                cbAttProg.IsChecked = true;
                string dateProg = lottery.getActivationDateString();
                // The activation date string is split on '/' as day/month/two-digit year, and the
                // year gets 2000 added. For example "05/03/24" becomes 5 March 2024.
                int day = int.Parse(dateProg.Split('/')[0]);
                int month = int.Parse(dateProg.Split('/')[1]);
                int year = int.Parse(dateProg.Split('/')[2])+2000;

                try
                {
                    // Day and month values that do not make a real date, such as 31/02, throw
                    // ArgumentOutOfRangeException. That exception is swallowed, so the picker
                    // keeps its previous date.
                    dpAttProg.SelectedDate = new DateTime(year, month, day);
                }
                catch (ArgumentOutOfRangeException) { }

            }
            else
            {
                dpAttProg.Visibility = Visibility.Hidden;
                txtBtAttLott.Text = "ATTIVAZIONE LOTTERIA";
                cbAttProg.IsChecked = false;
            }
        }

        private void ReportGlobale(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                if (IsAllDigits(closeDa.Text) && IsAllDigits(closeA.Text) && IsAllDigits(ticketDa.Text) && IsAllDigits(ticketA.Text))
                {
                    // The fields are checked once here, and then each report handler runs in turn
                    // with null arguments. Each handler checks again and reports its own printer
                    // error, so an error code from one report does not stop the next.
                    ReportAccettati(null, null);
                    ReportSospesi(null, null);
                    ReportRifiutati(null, null);
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "E' possibile inserire solo numeri");
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private void EliminaRifiutati(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                if (IsAllDigits(closeDa.Text) && IsAllDigits(closeA.Text) && IsAllDigits(ticketDa.Text) && IsAllDigits(ticketA.Text))
                {
                    int fromClose = int.Parse(closeDa.Text);
                    int toClose = int.Parse(closeA.Text);
                    int fromTicket = int.Parse(ticketDa.Text);
                    int toTicket = int.Parse(ticketA.Text);

                    // Uses the same four-number range layout as the reports, with the
                    // delete-discarded command prefix. Unlike the reports, it shows a toast on
                    // success.
                    string cmd = String.Format("{0}{1:D4}{2:D4}{3:D4}{4:D4}", CommandList.CMD_LOTTERY_DELETE_DISCARDED, fromClose, toClose, fromTicket, toTicket);
                    APIReadResponse res = GlobalConst.printer.sendCommandAndResponse(cmd);
                    if (res.errorCode != 0)
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore stampante", res.errorDesc, res.errorCode+"");
                    else
                        Toast.Show(Window.GetWindow(this), "Scontrini rifiutati correttamente eliminati", 3000);
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "E' possibile inserire solo numeri");
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Runs on every change to visible, including the first display. It recreates the
                // lottery object and reloads the counters, the send-after-close flag and the
                // activation controls.
                initLottery();
            }
        }

        private void ExportXml(object sender, RoutedEventArgs e)
        {
            var parent = Window.GetWindow(this);
            // The wait dialog is created up front but shown only on the export path; the other
            // branches never display it.
            var wo = new WaitOperation();
            if (GlobalConst.printer.isConnected())
            {
                DBSqliteManager db = new DBSqliteManager();
                // The pending count comes from the local database, not the printer. A count of
                // zero or less skips the prompt and shows the warning.
                int count = db.getCountLotteryPending();
                db.closeConn();
                if (count > 0)
                {
                    if (CustomMessage.ShowYesNo(Window.GetWindow(this), "Attenzione!", String.Format("Ci sono {0} scontrini pendenti, vuoi esportarli?", count)) == CustomMessageResult.Yes)
                    {
                        BackgroundWorker backgroundWorker = new BackgroundWorker();
                        backgroundWorker.DoWork += (snd, ea) =>
                        {
                            // The boolean from exportPending is handed to the completion handler
                            // through ea.Result, which is read on the UI thread.
                            ea.Result = lottery.exportPending();
                        };
                        backgroundWorker.RunWorkerCompleted += (snd, ea) =>
                        {
                            wo.CloseDialog();
                            wo.DisposeDialog();
                            this.Focus();
                            // The success toast appears only when the worker raised no exception
                            // and exportPending returned true. A false result or an error shows
                            // the failure.
                            if (ea.Error == null && ea.Result is bool && (bool)ea.Result)
                                Toast.Show(Window.GetWindow(this ), "Scontrini Pendenti Esportati correttamente", 3000);
                            else
                                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Esportazione fallita");
                        };

                        backgroundWorker.RunWorkerAsync();
                        wo.Show(parent);
                    }
                }
                else
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "Non ci sono scontrini pendenti da esportare");
                }
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "La stampante non è raggungibile.\nControllare i parametri di connessione.");
            }
        }

        private void InterrompiStampa(object sender, RoutedEventArgs e)
        {
            if (GlobalConst.printer.isConnected())
            {
                // Sends a fixed command with sendCommand, which reads no response here. When the
                // printer is not connected, the handler does nothing and shows no message.
                GlobalConst.printer.sendCommand("5005");
            }
        }
    }
}
