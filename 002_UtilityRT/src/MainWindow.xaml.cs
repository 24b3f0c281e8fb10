/*
 * Main window of a WPF desktop utility that drives a printer reached through a serial connection,
 * with a side menu that opens one page at a time. The constructor fills the primary screen's
 * working area, updates the local SQLite database, and shows the library and printer versions. It
 * then opens the printer connection and runs the firmware checks. Every menu handler follows the
 * same steps: RemoveBackgroundMenuItems clears all highlights and hides every page, then the
 * handler highlights its own entry and shows its page. GlobalConst.printer and
 * GlobalConst.connectionOpened are shared by all the printer calls, and CheckLotteryFW adds and
 * removes grid rows so that they match which lottery buttons are visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Automation.Peers;
using System.Windows.Forms;
using UtilityRT.Message;
using UtilityRTLib;
using UtilityRTLib.ResponseApi;
using System.Windows.Interop;
using System.Reflection;
using UtilityRT.Utils;


namespace UtilityRT
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// True while the TecnicoBtnFunctions panel is shown. TechnicalMenuBtn_Click and
        /// OpenTechnicalMenu flip it each time they show or hide that panel, so it must not be set
        /// anywhere else.
        /// </summary>
        private bool technicalMenuActive;
        /// <summary>
        /// Mirrors whether EsercenteBtnFunctions is visible. EsercenteMenuBtn_Click flips it after
        /// every click, so it starts false with the panel treated as hidden.
        /// </summary>
        private bool esercenteMenuReport;
        public bool dbPresentOnCreate = false;
        #region StartUp methods
        /// <summary>
        /// Costruttore della classe MainWindow
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();            
            // Places the window at the top left corner and sizes it to the primary screen's
            // working area, which is the screen without the taskbar. The WinForms Screen class
            // supplies these values.
            this.Top = 0;            
            this.Left = 0;            
            this.Width = Screen.PrimaryScreen.WorkingArea.Width;
            this.Height = Screen.PrimaryScreen.WorkingArea.Height;
            // Brings the database up to date and releases its connection before any page can open
            // its own DBSqliteManager.
            DBSqliteManager dbSql = new DBSqliteManager();
            dbSql.updateDB();
            dbSql.closeConn();
            UtilityRTLib.Service.PrintManagerRemoteActionService.ThreadControlPresenzaAzione();
            // This text is only a placeholder. It is overwritten below once the version strings
            // are known, unless a call before that throws.
            MainWindow_AppInfoVersion.Text = "Custom Fusion Test ver.00.01.62";
            String clientVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            String customVersion = "";
            String libVersion = "XXX";
            try
            {
                customVersion = GlobalConst.printer.GetVersion();
                libVersion = PrinterApi.GetLibInfo();
            }
            catch (Exception e)
            {
                customVersion = "xxxx";
            }
            MainWindow_AppInfoVersion.Text = "UtilityRT " + libVersion + "\nver: " + clientVersion + " - " + customVersion;
            // The custom settings must exist before InitPriter reads the saved port name from
            // them.
            GlobalConf.CreateCustomAppSettings();
            // Must run before the two checks that follow, because both send commands only when
            // GlobalConst.connectionOpened is true, and only InitPriter sets that flag.
            InitPriter();
            CheckLotteryFW();
            checkVersioneCorrispettivi();
        }

        /// <summary>
        /// Initialises the printer library and opens the connection with the serial parameters in
        /// GlobalConst. On success it sets connectionOpened. On a non-zero error code or an
        /// exception, it queues an error dialog for when the window has loaded, because this runs
        /// inside the constructor before the window is shown.
        /// </summary>
        private void InitPriter()
        {
            try
            {
                
                // This placeholder is always replaced by the result of OpenConnection before it is
                // read.
                APIBaseResponse response = new APIBaseResponse();
                
                GlobalConst.printer.InitLibrary();
                // A saved port name takes priority and is also written back to
                // GlobalConst.portName, so later code sees the same port. A null or empty setting
                // falls back to the default in GlobalConst.
                string portName = GlobalConf.ReadCustomAppSettings(GlobalConf.NODE_SETTINGS_DEFAULT_COMNAME);
                if (String.IsNullOrEmpty(portName))
                {
                    portName = GlobalConst.portName;
                }
                else
                {
                    GlobalConst.portName = portName;
                }

                response = GlobalConst.printer.OpenConnection(GlobalConst.baudRate, GlobalConst.dataBits, GlobalConst.stopBits, GlobalConst.parity, portName, GlobalConst.handshake, GlobalConst.dtr, GlobalConst.rts);
                // Any non-zero errorCode counts as a failure. In that case connectionOpened is
                // left as it was, and the lottery and version checks send nothing.
                if (response.errorCode != 0)
                {
                    // The lambda captures response, so the dialog shown on Loaded can include the
                    // library's error description and code. Window.GetWindow(this) makes this
                    // window the dialog's owner.
                    this.Loaded += delegate (object snd, RoutedEventArgs ea) {
                        CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore di connessione",
                                               "La stampante non è raggungibile.\nControllare i parametri di connessione.",response.errorDesc,response.errorCode.ToString());
                    };
                }
                else
                {
                    GlobalConst.connectionOpened = true;
                    
                }
            }
            catch (Exception e)
            {
                // Same deferred dialog as above, but without an error description or code, because
                // an exception produced no response.
                this.Loaded += delegate (object snd, RoutedEventArgs ea) {
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore di connessione",
                                           "La stampante non è raggungibile.\nControllare i parametri di connessione.");
                };
            }
        }
        #endregion

        #region MenuClick
        /// <summary>
        /// Metodo per la rimozione del colore di sfondo dalle voci del menù
        /// </summary>
        private void RemoveBackgroundMenuItems()
        {
            // Resets the menu before a handler shows its own entry: every container gets a new
            // white brush and every page is collapsed. A container or page added to the XAML must
            // also be added here, or it stays highlighted or visible underneath the next page.
            Color menuItemColor = (Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor);
            CloseBtnContainer.Background = new SolidColorBrush(menuItemColor);
            UtilityFunctionBtnContainer.Background = new SolidColorBrush(menuItemColor);
            MemoryBtnContainer.Background = new SolidColorBrush(menuItemColor);
            GenerateKeyBtnContainer.Background = new SolidColorBrush(menuItemColor);
            CensimentoBtnContainer.Background = new SolidColorBrush(menuItemColor);
            ActivationBtnContainer.Background = new SolidColorBrush(menuItemColor);
            InServizioBtnContainer.Background = new SolidColorBrush(menuItemColor);
            IntTecnicoBtnContainer.Background = new SolidColorBrush(menuItemColor);
            EventBtnContainer.Background = new SolidColorBrush(menuItemColor);
            XMLBrowserBtnContainer.Background = new SolidColorBrush(menuItemColor);
            ForzaInvioBtnContainer.Background = new SolidColorBrush(menuItemColor);
            ExportXMLBtnContainer.Background = new SolidColorBrush(menuItemColor);
            PrintReportBtnContainer.Background = new SolidColorBrush(menuItemColor);
            AnagraphicBtnContainer.Background = new SolidColorBrush(menuItemColor);
            RegressioneBtnContainer.Background = new SolidColorBrush(menuItemColor);
            ProgressioneBtnContainer.Background = new SolidColorBrush(menuItemColor);
            GestioneFirmwareBtnContainer.Background = new SolidColorBrush(menuItemColor);
            ConfigurazioneIvaBtnContainer.Background = new SolidColorBrush(menuItemColor);
            ConfigurazioneLotteriaBtnContainer.Background = new SolidColorBrush(menuItemColor);
            TestLotteriaButtonContainer.Background = new SolidColorBrush(menuItemColor);
            ArrotondamentoBtnContainer.Background = new SolidColorBrush(menuItemColor);

            // Collapsing leaves each page's Content in place. A page built once keeps its object
            // and its state across later visits.
            ChiusuraPage.Visibility = Visibility.Collapsed;
            UtilitaPage.Visibility = Visibility.Collapsed;
            MemoryManagementPage.Visibility = Visibility.Collapsed;
            ForzaInvioPage.Visibility = Visibility.Collapsed;
            EsportaXMLPage.Visibility = Visibility.Collapsed;
            StampaReportPage.Visibility = Visibility.Collapsed;
            GeneraChiavePage.Visibility = Visibility.Collapsed;
            CensimentoPage.Visibility = Visibility.Collapsed;
            AttivazionePage.Visibility = Visibility.Collapsed;
            InServizioPage.Visibility = Visibility.Collapsed;
            InterventoTecnicoPage.Visibility = Visibility.Collapsed;
            EventoPage.Visibility = Visibility.Collapsed;
            XMLBrowserPage.Visibility = Visibility.Collapsed;
            AnagraficaPage.Visibility = Visibility.Collapsed;
            RegressionePage.Visibility = Visibility.Collapsed;
            ProgressionePage.Visibility = Visibility.Collapsed;
            GestioneFirmwarePage.Visibility = Visibility.Collapsed;
            ConfigurazioneLotteriaPage.Visibility = Visibility.Collapsed;
            ConfigurazioneIvaPage.Visibility = Visibility.Collapsed;
            TestLotteriaPage.Visibility = Visibility.Collapsed;
            ArrotondamentoPage.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Metodo per la gestione della chiusura
        /// </summary>
        private void CloseBtn_Click(object sender, MouseButtonEventArgs e)
        {
            // The order matters: the reset comes first, so the highlight set on the next line is
            // the only one left.
            RemoveBackgroundMenuItems();
            CloseBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            // Each page is built the first time its entry is clicked, so constructors that read the
            // printer or the database run only then, with the connection already set up.
            if (ChiusuraPage.Content == null) ChiusuraPage.Content = new Pages.ChiusuraPage();
            ChiusuraPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del menù utility fiscale
        /// </summary>
        private void UtilityBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            UtilityFunctionBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (UtilitaPage.Content == null) UtilitaPage.Content = new Pages.UtilitaPage();
            UtilitaPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del bottone del menu dei tecnici
        /// </summary>
        private void TechnicalMenuBtn_Click(object sender, MouseButtonEventArgs e)
        {
            // When the menu is closed, the dialog's OnPasswordSetted event passes the typed
            // password to OpenTechnicalMenu. ShowDialog blocks until the dialog closes, and
            // CheckLotteryFW then refreshes the lottery buttons whether or not the password was
            // accepted. When the menu is open, the click hides it with no password.
            if (!technicalMenuActive)
            {
                PasswordDialog dlg = new PasswordDialog(this);
                dlg.OnPasswordSetted += (snd, ea) =>
                {
                    OpenTechnicalMenu(ea.password);
                };
                dlg.ShowDialog();
                CheckLotteryFW();
            }
            else
            {
                TecnicoBtnFunctions.Visibility = Visibility.Collapsed;
                technicalMenuActive = !technicalMenuActive;
            }          
        }

        /// <summary>
        /// Public, so code outside the class can also toggle the technical panel. While the panel
        /// is active, any argument closes it, because pass is checked only on the way in.
        /// </summary>
        public void OpenTechnicalMenu(string pass)
        {
            if (!technicalMenuActive)
            {
                // String == is an ordinal comparison, so case and spacing must match exactly. A
                // wrong password shows an error and leaves the panel and the flag unchanged.
                if (pass == GlobalConst.passwordMenuTecnico)
                {
                    TecnicoBtnFunctions.Visibility = Visibility.Visible;
                    technicalMenuActive = !technicalMenuActive;                    
                }
                else
                {
                    CustomMessage.Show(this, CustomMessage.ERROR, "Errore", "Password non valida");
                }
            }
            else
            {
                TecnicoBtnFunctions.Visibility = Visibility.Collapsed;
                technicalMenuActive = !technicalMenuActive;
            }
        }

        /// <summary>
        /// Metodo per la gestione del bottone "Genera Chiave
        /// </summary>
        private void GenerateKeyBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            GenerateKeyBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (GeneraChiavePage.Content == null) GeneraChiavePage.Content = new Pages.GeneraChiavePage();
            GeneraChiavePage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del bottone per il "Censimento"
        /// </summary>
        private void CensimentoBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            CensimentoBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (CensimentoPage.Content == null) CensimentoPage.Content = new Pages.CensimentoPage();
            CensimentoPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del bottone di "Attivazione"
        /// </summary>
        private void ActivationBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            ActivationBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (AttivazionePage.Content == null) AttivazionePage.Content = new Pages.AttivazionePage();
            AttivazionePage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del bottone di "In Servizio"
        /// </summary>
        private void InServizioBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            InServizioBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (InServizioPage.Content == null) InServizioPage.Content = new Pages.InServizioPage();
            InServizioPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del bottone di "In Intervento Tecnico"
        /// </summary>
        private void IntTecnicoBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            IntTecnicoBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (InterventoTecnicoPage.Content == null) InterventoTecnicoPage.Content = new Pages.InterventoTecnicoPage();
            InterventoTecnicoPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del bottone per la selezione dell'evento da stampare in coda al gdf
        /// </summary>
        private void EventoBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            EventBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (EventoPage.Content == null) EventoPage.Content = new Pages.EventoPage();
            EventoPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del menu per aprire il browser dei file XML
        /// </summary>
        private void XMLBrowserBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            XMLBrowserBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (XMLBrowserPage.Content == null) XMLBrowserPage.Content = new Pages.XMLBrowserPage();
            XMLBrowserPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del menu per aprire il menu per gestire i report
        /// </summary>
        private void EsercenteMenuBtn_Click(object sender, MouseButtonEventArgs e)
        {
            // Toggles the panel and flips the flag. Every click, opening or closing, also calls
            // CheckLotteryFW, which sends a status command whenever the connection is open.
            if (!esercenteMenuReport)
            {
                EsercenteBtnFunctions.Visibility = Visibility.Visible;
            }
            else
            {
                EsercenteBtnFunctions.Visibility = Visibility.Collapsed;
            }
            esercenteMenuReport = !esercenteMenuReport;
            CheckLotteryFW();
        }
        /// <summary>
        /// Metodo per la gestione del click del bottono per forzare l'invio dei report
        /// </summary>
        private void ForzaInvioBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            ForzaInvioBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (ForzaInvioPage.Content == null) ForzaInvioPage.Content = new Pages.ForzaInvioPage();
            ForzaInvioPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone per l'esportazione in XML
        /// </summary>
        private void ExportXMLBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            ExportXMLBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (EsportaXMLPage.Content == null) EsportaXMLPage.Content = new Pages.EsportaXML();
            EsportaXMLPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone per la stampa dei report
        /// </summary>
        private void PrintReportBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            PrintReportBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (StampaReportPage.Content == null) StampaReportPage.Content = new Pages.StampaReportPage();
            StampaReportPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone per l'anagrafica
        /// </summary>
        private void AnagraphicBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            AnagraphicBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (AnagraficaPage.Content == null) AnagraficaPage.Content = new Pages.AnagraficaPage();
            AnagraficaPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone di regressione
        /// </summary>
        private void RegressioneBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            RegressioneBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (RegressionePage.Content == null) RegressionePage.Content = new Pages.RegressionePage();
            RegressionePage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone di progressione
        /// </summary>
        private void ProgressioneBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            ProgressioneBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (ProgressionePage.Content == null) ProgressionePage.Content = new Pages.ProgressionePage();
            ProgressionePage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// metodo per la gestione del click del bottone Gestione firmware
        /// </summary>
        private void GFirmwareBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            GestioneFirmwareBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (GestioneFirmwarePage.Content == null) GestioneFirmwarePage.Content = new Pages.GestioneFirmwarePage();
            GestioneFirmwarePage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone di configurazione dell'IVA
        /// </summary>
        private void ConfigurazioneIvaBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            ConfigurazioneIvaBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (ConfigurazioneIvaPage.Content == null) ConfigurazioneIvaPage.Content = new Pages.ConfigurazioneIvaPage();
            ConfigurazioneIvaPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone per i test della lotteria dei corrispettivi
        /// </summary>
        private void TestLotteriaBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            TestLotteriaButtonContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (TestLotteriaPage.Content == null) TestLotteriaPage.Content = new Pages.TestLotteriaPage();
            TestLotteriaPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone per configurare la lotteria dei corrispettivi
        /// </summary>
        private void ConfigurazioneLotteriaBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            ConfigurazioneLotteriaBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (ConfigurazioneLotteriaPage.Content == null) ConfigurazioneLotteriaPage.Content = new Pages.ConfigurazioneLotteriaPage();
            ConfigurazioneLotteriaPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione del click del bottone per la configurazione del arrotondamento
        /// </summary>
        private void ArrotondamentoBtn_Click(object sender, MouseButtonEventArgs e)
        {
            RemoveBackgroundMenuItems();
            ArrotondamentoBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            if (ArrotondamentoPage.Content == null) ArrotondamentoPage.Content = new Pages.ArrotondamentoPage();
            ArrotondamentoPage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Metodo per la gestione della chiusura della connessione con la stampante
        /// </summary>
        private void Window_Close(object sender, CancelEventArgs e)
        {
            // Handles the window's closing event (CancelEventArgs) and closes the printer
            // connection on every close, whether or not the connection was opened.
            GlobalConst.printer.CloseConnection();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Metodo per la gestione della visibilità degli elementi inerenti la lotteria dei corrispettivi
        /// </summary>
        private void CheckLotteryFW()
        {
            // Asks the printer for its logic status with the argument "1". A reply without "ERR"
            // and longer than 52 characters counts as lottery firmware, so a 53-character reply
            // qualifies and a 52-character one does not. The test button lives in row 11 of
            // TecnicoBtnFunctions and the lottery configuration button in row 4 of
            // EsercenteBtnFunctions. Each row is inserted or removed only together with its
            // button's visibility change, so calling this again does not stack rows.
            if (GlobalConst.connectionOpened)
            {
                APIReadResponse resp = GlobalConst.printer.sendCommandAndResponse(CommandList.CMD_LOGIC_STATUS_RT + "1");
				// When the reply does not qualify, the else branch hides both buttons and drops
				// their rows. GlobalConst.isLotteryFW is set only on this path.
				if (!resp.printerResponse.Contains("ERR") && resp.printerResponse.Length > 52) {
					GlobalConst.isLotteryFW = true;
					if (TestLotteriaButtonContainer.Visibility == Visibility.Collapsed) {
						// A 40-pixel row is inserted at index 11 and the rows after it shift down,
						// which makes room for the test button.
						RowDefinition dynBtnLotteryTest = new RowDefinition();
						dynBtnLotteryTest.Height = new GridLength(40);
						TecnicoBtnFunctions.RowDefinitions.Insert(11, dynBtnLotteryTest);
						TestLotteriaButtonContainer.Visibility = Visibility.Visible;
					}

					// Outside the TEST environment the test button is hidden again. If it was
					// collapsed on entry, the row inserted just above is removed, so the grid ends
					// up as before and only the configuration button can appear.
					if (UtilityRTLib.Utils.GlobalLibConst.ENVIRONMENT != UtilityRTLib.Enum.EnvironmentEnum.TEST)
					{
						TestLotteriaButtonContainer.Visibility = Visibility.Collapsed;
						TecnicoBtnFunctions.RowDefinitions.RemoveAt(11);
					}

					if (ConfigurazioneLotteriaBtnContainer.Visibility == Visibility.Collapsed)
					{
						// Same pattern for the merchant menu: a 40-pixel row at index 4 is added
						// only when the configuration button is being shown.
						EsercenteBtnFunctions.RowDefinitions.Insert(4, new RowDefinition { Height = new GridLength(40) });
						ConfigurazioneLotteriaBtnContainer.Visibility = Visibility.Visible;                         
					}
				}   else {
					// In this branch and the one below, the lottery test row is removed only while
					// the test button is visible, since row 11 is there exactly then.
					if (TestLotteriaButtonContainer.Visibility != Visibility.Collapsed) {
						TestLotteriaButtonContainer.Visibility = Visibility.Collapsed;
						TecnicoBtnFunctions.RowDefinitions.RemoveAt(11);
					}
					if (ConfigurazioneLotteriaBtnContainer.Visibility != Visibility.Collapsed) {
						ConfigurazioneLotteriaBtnContainer.Visibility = Visibility.Collapsed;
						EsercenteBtnFunctions.RowDefinitions.RemoveAt(4);
					}
				}
            }
            else
            {
                // Without a connection, both lottery buttons are hidden and their rows removed.
                // The visibility checks make sure only rows that were inserted get removed.
                if (TestLotteriaButtonContainer.Visibility != Visibility.Collapsed)
                {
                    TestLotteriaButtonContainer.Visibility = Visibility.Collapsed;
                    TecnicoBtnFunctions.RowDefinitions.RemoveAt(11);
                }
                if (ConfigurazioneLotteriaBtnContainer.Visibility != Visibility.Collapsed)
                {
                    ConfigurazioneLotteriaBtnContainer.Visibility = Visibility.Collapsed;
                    EsercenteBtnFunctions.RowDefinitions.RemoveAt(4);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so command "1512" is sent only when the connection is
        /// open. Only a reply equal to exactly "1" sets GlobalLibConst.versioneCorr to 7. Any other
        /// reply leaves it unchanged.
        /// </summary>
        private void checkVersioneCorrispettivi()
        {
            if (GlobalConst.connectionOpened && GlobalConst.printer.sendCommandAndResponse("1512").printerResponse.Equals("1"))
            {
                UtilityRTLib.Utils.GlobalLibConst.versioneCorr = 7;
            }
        }

        #endregion

        #region window title bar button, Minimize, Close, Activated

        private void Close_Window(object sender, RoutedEventArgs e)
        {
            // Switches to a bordered style before closing, in the same way as Reduce_Window.
            // OnActivated is what restores the borderless style.
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.Close();
        }

        private void Reduce_Window(object sender, RoutedEventArgs e)
        {
            // Minimises with a bordered style. When the window is activated again, OnActivated
            // puts WindowStyle back to None.
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Runs on every activation. When the style is not None, for example after Reduce_Window,
        /// the reset is queued on the dispatcher at ApplicationIdle priority, so it runs only after
        /// the pending activation and layout work is done.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (WindowStyle != WindowStyle.None)
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new DispatcherOperationCallback(
                        delegate (object unused)
                        {
                            this.WindowStyle = WindowStyle.None;
                            return null;
                        }),
                    null);
        }

        #endregion


        /// <summary>
        /// Only shows or hides the utility submenu. It leaves page visibility and highlights as
        /// they are.
        /// </summary>
        private void UtilityBtnContainer_Click(object sender, MouseButtonEventArgs e)
        {
            if (UtilityBtnFunctions.Visibility == Visibility.Visible)
            {
                UtilityBtnFunctions.Visibility = Visibility.Collapsed;
            }
            else
            {
                UtilityBtnFunctions.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Does nothing while the memory page is already visible. Otherwise it needs an open
        /// connection and a reply to CMD_CHECK_MEMORY_ACCESS without "ERR" before it asks for a
        /// password. It then opens the page with the same reset, highlight and lazy-build steps as
        /// the other entries.
        /// </summary>
        private void MemoryBtnContainer_Click(object sender, MouseButtonEventArgs e)
        {
            if (MemoryManagementPage.Visibility != Visibility.Visible)
            {
                if (GlobalConst.connectionOpened)
                {
                    if (GlobalConst.printer.sendCommandAndResponse(CommandList.CMD_CHECK_MEMORY_ACCESS).printerResponse.Contains("ERR"))
                    {
                        CustomMessage.Show(this, CustomMessage.ERROR, "Errore", "Impossibile modificare i dati di accesso alle memorie.\nVerificare il collegamento con la stampante o la presenza di aggiornamenti Firmware.");
                    }
                    else
                    {
                        PasswordDialog dlg = new PasswordDialog(this);
                        dlg.OnPasswordSetted += (o, ea) =>
                        {
                            // The stored password is read inside the callback, so each submitted
                            // password is checked against the current database value. The database
                            // connection is closed before the comparison.
                            DBSqliteManager dbSql = new DBSqliteManager();
                            string memoryPasswd = dbSql.getMemoryPasswd();
                            dbSql.closeConn();
                            // A null or empty stored password falls back to the technical menu
                            // password, so that password opens the page until one is saved.
                            if(String.IsNullOrEmpty(memoryPasswd))
                            {
                                memoryPasswd = GlobalConst.passwordMenuTecnico;
                            }
                            // Equals here is an ordinal, case-sensitive comparison with the typed
                            // password. A mismatch leaves the current page and highlights
                            // untouched.
                            if (memoryPasswd.Equals(ea.password))
                            {
                                RemoveBackgroundMenuItems();
                                MemoryBtnContainer.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
                                if (MemoryManagementPage.Content == null) MemoryManagementPage.Content = new Pages.MemoryManagementPage();
                                MemoryManagementPage.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                CustomMessage.Show(this, CustomMessage.ERROR, "Errore", "Password non valida");
                            }
                        };
                        dlg.ShowDialog();
                    }
                }
                else
                {
                    CustomMessage.Show(this, CustomMessage.ERROR, "ERRORE", "Impossibile raggiungere la stampante");
                }

            }
        }
    }



}
