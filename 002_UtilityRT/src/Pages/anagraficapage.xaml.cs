/*
 * Saves the shop's registry data typed on this page as six remote-service preference values in the
 * SQLite store, then reports the outcome with a toast or an error dialog. The six keys are the
 * same ones written by the activation page after a successful activation. Keep the field-to-key
 * mapping identical in both places.
 */
using System.Windows;
using System.Windows.Controls;
using UtilityRT.Message;
using UtilityRTLib.Utils;
using UtilityRT.Utils;
using UtilityRTLib;
using System;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Interaction logic for anagraficapage.xaml
    /// </summary>
    /// 
    public partial class AnagraficaPage : Page
    {
        /// <summary>
        /// A new manager is created on each save and kept here; it is closed at the end of a
        /// successful save.
        /// </summary>
        private DBSqliteManager db;

        private string AnagraphicInfoFileName = "AnagraphicInfo.txt";

        public string AnagLabel_1 = "CF/P.IVA esercente";
        public string AnagLabel_2 = "Numero punto vendita";
        public string AnagLabel_3 = "P.IVA concessionario";
        public string AnagLabel_4 = "Descrizione punto vendita";
        public string AnagLabel_5 = "C.A.P. punto vendita";
        public string AnagLabel_6 = "Nazione punto vendita";

        public AnagraficaPage()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Reads and trims all six text boxes first, then writes them in one try block. Any
        /// exception from opening the database or from any single write marks the whole save as
        /// failed, even if some earlier keys were already updated.
        /// </summary>
        private void SalvaAnagrafica_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool success = false;
            string CFisEsercente = cfPIvaEserc.Text.Trim();
            string NPuntoVendita = NumeroPuntoVendita.Text.Trim();
            string PIVAConcessionario = PivaConcess.Text.Trim();
            string DescPuntoVendita = descrPV.Text.Trim();
            string CAPPuntoVendita = capPV.Text.Trim();
            string NazionePuntoVendita = nazionePV.Text.Trim();
            try
            {
                db = new DBSqliteManager();

                // The mapping is not positional: the concessionaire VAT number goes to RetailerId,
                // the shop number to RetailerInfo and the merchant tax code to RetailerCode.
                db.updateRemoteServicePreferencesValue("RetailerId", PIVAConcessionario);
                db.updateRemoteServicePreferencesValue("RetailerInfo", NPuntoVendita);
                db.updateRemoteServicePreferencesValue("RetailerCode", CFisEsercente);
                db.updateRemoteServicePreferencesValue("RetailerDescription", DescPuntoVendita);
                db.updateRemoteServicePreferencesValue("RetailerCap", CAPPuntoVendita);
                db.updateRemoteServicePreferencesValue("RetailerCountry", NazionePuntoVendita);
                db.closeConn();

                success = true;
            }
            catch (Exception exc)
            {
                // The exception is not shown or logged, so the user sees only the generic error
                // below.
                success = false;
            }

            if (success)
            {
                Toast.Show(Window.GetWindow(this), "Salvataggio eseguito con successo", 3000);
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore nel salvataggio del file");
            }
            
        }
    }
}
