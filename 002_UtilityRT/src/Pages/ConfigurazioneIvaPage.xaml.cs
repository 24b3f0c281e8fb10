/*
 * Shows and toggles the VAT ventilation setting of the printer in GlobalConst.printer, and stores
 * an agency choice as a SQLite preference. When the page becomes visible, the printer is queried,
 * the result is cached in vat_flag_active, and the labels are redrawn from it. A toggle runs a
 * ZSplash init and then the set call on a BackgroundWorker while a WaitOperation dialog is shown;
 * the state is re-read before the UI updates. Agency changes are refused and reverted while
 * checkDayOpen reports an open day; otherwise they are saved and the two agency labels are
 * animated to mark the choice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UtilityRT.Message;
using System.ComponentModel;
using UtilityRT.Utils;
using UtilityRTLib.Utils;
using UtilityRTLib;
using UtilityRT.Pages;
using UtilityRTLib.Enum;
using System.Windows.Media.Animation;


namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per ConfigurazioneIvaPage.xaml
    /// </summary>
    public partial class ConfigurazioneIvaPage : Page
    {
        /// <summary>
        /// Cached printer state: true only when the last query had no errors, returned XML, and
        /// that XML text was exactly "1". It is read by the redraw and by the checkbox handler.
        /// </summary>
        private Boolean vat_flag_active = false;

        public ConfigurazioneIvaPage()
        {
            InitializeComponent();

            // Reads the saved agency choice so the checkbox starts in the stored state; the
            // connection is closed right after the read.
            DBSqliteManager dBSqliteManager = new DBSqliteManager();
            bool ssn = dBSqliteManager.getPreferenceBool(UtilityRTLib.Db.DBPreferences.SelectedAgency);
            dBSqliteManager.closeConn();
            checkAgency.IsChecked = ssn;

            manageTextAgency();
        }

        private void updateVatStatus()
        {
            // Resetting first means any error or missing XML leaves the flag reading "not active".
            vat_flag_active = false;
            AEResponse aeResponse = new AEResponse();
            aeResponse = GlobalConst.printer.performGetVatSettings();
            if (!aeResponse.containsErrors() && aeResponse.xmlResponsePresent && aeResponse.xmlResponse.Equals("1"))
                vat_flag_active = true;
        }
        
        private void refreshVatStatusGraphics()
        {

            checkProgrammazione.IsChecked = false;

            // With the confirmation checkbox cleared, the button label names the current state.
            // When the checkbox is ticked, CheckBoxProgrammazioneChanged swaps it to the action,
            // e.g. active → "DISATTIVA".
            if (vat_flag_active)
            {
                VentilazioneIVALabel.Text = "Ventilazione IVA ATTIVA";
                DisattivaBtnLabel.Text = "ATTIVA";
                return;
            }
            else
            {
                VentilazioneIVALabel.Text = "Ventilazione IVA NON ATTIVA";
                DisattivaBtnLabel.Text = "DISATTIVA";
            }

        }

        public void refreshVatStatus()
        {
            updateVatStatus();
            refreshVatStatusGraphics();
        }

        /// <summary>
        /// PULSANTE DISATTIVA/ATTIVA VENTILAZIONE IVA
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Disattiva_Click(object sender, RoutedEventArgs e)
        {
            
            Window owner = Window.GetWindow(this);
            WaitOperation w = new WaitOperation();

            BackgroundWorker worker = new BackgroundWorker();
            // Runs off the UI thread, so it makes only printer calls and touches no controls. The
            // flag written by updateVatStatus is read later in the completed handler.
            worker.DoWork += (snd, ea) =>
            {
                 AEResponse response = new AEResponse();

                // This response is overwritten by the set call, so only the set result is
                // reported.
                response = new ZSplash(GlobalConst.printer, 0, 0, EnvironmentEnum.CONFIGUREZWAITZ).initZSplash();

                response = GlobalConst.printer.performSetVatSettings();

                // The state is re-read only on success; after a failure the flag keeps its
                // previous value.
                if(!response.containsErrors())
                    updateVatStatus();

                ea.Result = response;

            };
            // The wait dialog is closed before any error or toast is shown, so the message is not
            // hidden behind it.
            worker.RunWorkerCompleted += (snd,ea) =>
            {
                w.CloseDialog();
                w.DisposeDialog();

                this.Focus();

                AEResponse aeResponsee = (AEResponse)ea.Result;

                if (aeResponsee.containsErrors())
                {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR,"Errore", "Errore Stampante", aeResponsee.printerErrorMessage,aeResponsee.errorCode);
                    return;
                }
                refreshVatStatusGraphics();

                Toast.Show(Window.GetWindow(this), "Configurazione ventilazione IVA eseguita con successo", 3000);
            };
            // The worker is started first, then the wait dialog is shown over the owner window.
            worker.RunWorkerAsync();
            w.Show(owner);

        }

        /// <summary>
        /// GESTIONE GRAFICA PULSANTE DISATTIVA/ATTIVA IVA
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBoxProgrammazioneChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?, so with these explicit comparisons an indeterminate (null) state
            // leaves the button unchanged. Ticked enables the button in white, cleared disables it
            // in grey.
            if (checkProgrammazione.IsChecked == true)
            {
                DisattivaBtnLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor));
                DisattivaBtn.IsEnabled = true;
                if (vat_flag_active)
                    DisattivaBtnLabel.Text = "DISATTIVA";
                else
                    DisattivaBtnLabel.Text = "ATTIVA";

            }
            else if (checkProgrammazione.IsChecked == false)
            {
                DisattivaBtnLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.customGrey));
                DisattivaBtn.IsEnabled = false;
                if (vat_flag_active)
                    DisattivaBtnLabel.Text = "ATTIVA";
                else
                    DisattivaBtnLabel.Text = "DISATTIVA";
            }
        }

        /// <summary>
        /// AGGIORNAMENTO STATO VENTILAZIONE IVA AL RETURN ALLA PAGINA
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on both hide and show. The printer is queried only on show,
            // and this query runs on the UI thread.
            if (this.IsVisible)
            {
                refreshVatStatus();
            }
        }

        private void changeAgency(object sender, RoutedEventArgs e)
        {
            // Switching agency is refused while a day is open. The checkbox is flipped back by
            // negating its current value; a null value counts as false, so it becomes true.
            if (GlobalConst.printer.checkDayOpen())
            {
                UtilityRT.Message.CustomMessage.Show(Window.GetWindow(this), CustomMessage.WARNING, "Attenzione", "E' necessario effettuare prima una chiusura");
                checkAgency.IsChecked = !checkAgency.IsChecked.GetValueOrDefault();
                return;
            }

            // The new choice is persisted only when no day is open.
            DBSqliteManager dBSqliteManager = new DBSqliteManager();
            dBSqliteManager.setPreferenceBool(UtilityRTLib.Db.DBPreferences.SelectedAgency, checkAgency.IsChecked.GetValueOrDefault());
            dBSqliteManager.closeConn();

            manageTextAgency();
        }

        /// <summary>
        /// Both labels are first reset to 13 pt grey with new brushes, so each call starts from the
        /// same base. The selected label then grows to 15 pt and turns black over 0.3 s.
        /// </summary>
        private void manageTextAgency()
        {
            //default state
            AgencyAE.FontSize = 13;
            AgencySSN.FontSize = 13;

            AgencySSN.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a3a3a3"));
            AgencyAE.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a3a3a3"));

            if (checkAgency.IsChecked == true)
            {
                AgencySSN.BeginAnimation(TextBlock.FontSizeProperty, new DoubleAnimation(AgencySSN.FontSize, 15, TimeSpan.FromSeconds(0.3)));
                AgencyAE.BeginAnimation(TextBlock.FontSizeProperty, new DoubleAnimation(AgencyAE.FontSize, 13, TimeSpan.FromSeconds(0.3)));

                AgencySSN.Foreground.BeginAnimation(SolidColorBrush.ColorProperty,
                    new ColorAnimation((Color)ColorConverter.ConvertFromString("#a3a3a3"), (Color)ColorConverter.ConvertFromString("#000000"), TimeSpan.FromSeconds(0.3))
                 );

                // The unselected label's colour runs from black to grey, even though its brush was
                // just set to grey.
                AgencyAE.Foreground.BeginAnimation(SolidColorBrush.ColorProperty,
                    new ColorAnimation((Color)ColorConverter.ConvertFromString("#000000"), (Color)ColorConverter.ConvertFromString("#a3a3a3"), TimeSpan.FromSeconds(0.3))
                 );
            }
            else
            {
                // This branch mirrors the ticked case with the roles swapped: AgencyAE is
                // highlighted and AgencySSN fades back to grey.
                AgencyAE.BeginAnimation(TextBlock.FontSizeProperty, new DoubleAnimation(AgencyAE.FontSize, 15, TimeSpan.FromSeconds(0.3)));
                AgencySSN.BeginAnimation(TextBlock.FontSizeProperty, new DoubleAnimation(AgencySSN.FontSize, 13, TimeSpan.FromSeconds(0.3)));

                AgencyAE.Foreground.BeginAnimation(SolidColorBrush.ColorProperty,
                    new ColorAnimation((Color)ColorConverter.ConvertFromString("#a3a3a3"), (Color)ColorConverter.ConvertFromString("#000000"), TimeSpan.FromSeconds(0.3))
                 );

                AgencySSN.Foreground.BeginAnimation(SolidColorBrush.ColorProperty,
                    new ColorAnimation((Color)ColorConverter.ConvertFromString("#000000"), (Color)ColorConverter.ConvertFromString("#a3a3a3"), TimeSpan.FromSeconds(0.3))
                 );
            }
        }

    }
}
