/*
 * Activates the device with technician and merchant data, optionally with a date it was put into
 * service, and stores the shop data locally once the activation succeeds. The click handler reads
 * every text box on the UI thread and checks the date format only when the telematic box is
 * ticked. It then runs the printer call on a BackgroundWorker while a wait dialog is shown. The
 * completion handler closes the dialog and shows either the success toast or an error built from
 * the exception or the device response.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using UtilityRT.Message;
using UtilityRT.Utils;
using UtilityRTLib;
using UtilityRTLib.Utils;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Interaction logic for attivazionepage.xaml
    /// </summary>
    /// 
    public partial class AttivazionePage : Page
    {
        #region db
        private DBSqliteManager db;
        #endregion

        public AttivazionePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enables the date label and editor and turns them black when the box is ticked. Otherwise
        /// it disables them and greys them out, using the hex colour strings from GlobalConst.
        /// </summary>
        private void CheckBoxTelematicoChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (checkTelematico.IsChecked == true)
            {
                labelDataInServizio.IsEnabled = true;
                labelDataInServizio.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(GlobalConst.blackColor)));
                editDataInServizio.IsEnabled = true;
                editDataInServizio.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(GlobalConst.blackColor)));
            } else
            {
                labelDataInServizio.IsEnabled = false;
                labelDataInServizio.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(GlobalConst.alternativeGreyCustomColor)));
                editDataInServizio.IsEnabled = false;
                editDataInServizio.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(GlobalConst.alternativeGreyCustomColor)));
            }
        }

        private void Attivazione_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // All control values are copied into locals here because WPF controls may only be read
            // on the UI thread. The worker delegate below uses these copies.
            string CFTecnico = codiceFiscaleTecnico.Text.Trim();
            string PIvaLab = pIvaLab.Text.Trim();

            string CFisEsercente = cFisEsercente.Text.Trim();
            string NPuntoVendita = NumPuntoV.Text.Trim();
            string PIVAConcessionario = pIvaConcess.Text.Trim();
            string DescPuntoVendita = descPV.Text.Trim();
            string CAPPuntoVendita = CAPPV.Text.Trim();
            String NazionePuntoVendita = NazionePV.Text.Trim();

            string DataMessaInServizio = editDataInServizio.Text.Trim();
            // Always false on this page, so the activation is never forced from here.
            Boolean ForzaAttivazione = false;
            Boolean okFormat = true;

            if (checkTelematico.IsChecked == true)
            {
                // It checks the shape, not the calendar, so "31/02/2024" passes.
                Regex reg = new Regex(@"^[0-9]{2}[/][0-9]{2}[/][0-9]{4}$");
                okFormat = reg.IsMatch(DataMessaInServizio);
            }
            else
            {
                // With the box unticked, any typed date is discarded and an empty date is sent to
                // the device.
                DataMessaInServizio = "";
                okFormat = true;
            }

            // The empty test also lets an empty date through when the box is ticked, because the
            // regex rejects it but the first condition accepts it.
            if (DataMessaInServizio == "" || okFormat)
            {


                Window win = Window.GetWindow(this);

                WaitOperation WW = new WaitOperation();

                System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
                delegate (object snd, System.ComponentModel.DoWorkEventArgs ea)
                {
                    AEResponse risultato = new AEResponse();
                    // Runs on the worker thread and may block for the length of the device
                    // exchange.
                    risultato = GlobalConst.printer.PerformAttivazione(CFTecnico, PIvaLab, CFisEsercente, DataMessaInServizio, ForzaAttivazione);
                    if(!risultato.containsErrors())
                    {
                        // Shop data is saved only after the device reports no errors; a failed
                        // save throws, so the completed handler shows it instead of success.
                        toAttivazione(CFisEsercente, NPuntoVendita, PIVAConcessionario, DescPuntoVendita, CAPPuntoVendita, NazionePuntoVendita);
                    }
                    ea.Result = risultato;
                });

                bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                delegate (object snd, System.ComponentModel.RunWorkerCompletedEventArgs ea)
                {
                    WW.CloseDialog();
                    WW.DisposeDialog();
                    this.Focus();

                    // Reading ea.Result when Error is set would itself throw, so the handler
                    // returns before it reaches that line. Error covers both a device-call failure
                    // and a failed shop-data save.
                    if (ea.Error != null)
                    {
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Attivazione Fallita", ea.Error.Message, "");
                        return;
                    }
                    AEResponse ritorno = ea.Result as AEResponse;
                    if (!ritorno.containsErrors())
                    {
                        Toast.Show(Window.GetWindow(this), "Attivazione eseguita con successo", 3000);
                    }
                    else
                    {
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Attivazione Fallita", ritorno.errorDescription , ritorno.errorCode);
                    }
                });

                // RunWorkerCompleted is raised through the synchronization context captured here
                // on the UI thread, which is why the completion handler can close the dialog and
                // touch controls directly.
                bw.RunWorkerAsync();
                WW.Show(win);   
            } else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "Dato non valido");
            }
        }

        /// <summary>
        /// Called from the worker thread. It writes the same six keys as the registry page, in the
        /// same field-to-key mapping. Any failure is rethrown with an Italian prefix and the
        /// original exception kept as inner, so the error dialog shows the prefix followed by the
        /// original message.
        /// </summary>
        private void toAttivazione(string CFisEsercente, string NPuntoVendita, string PIVAConcessionario, string DescPuntoVendita, string CAPPuntoVendita, String NazionePuntoVendita)
        {
            try
            {
                db = new DBSqliteManager();
                
                db.updateRemoteServicePreferencesValue("RetailerId", PIVAConcessionario);
                db.updateRemoteServicePreferencesValue("RetailerInfo", NPuntoVendita);
                db.updateRemoteServicePreferencesValue("RetailerCode", CFisEsercente);
                db.updateRemoteServicePreferencesValue("RetailerDescription", DescPuntoVendita);
                db.updateRemoteServicePreferencesValue("RetailerCap", CAPPuntoVendita);
                db.updateRemoteServicePreferencesValue("RetailerCountry", NazionePuntoVendita);
                db.closeConn();

            }catch(Exception exc)
            {
                throw new Exception("Dati del punto vendita non salvati: " + exc.Message, exc);
            }
        }
    }
}
