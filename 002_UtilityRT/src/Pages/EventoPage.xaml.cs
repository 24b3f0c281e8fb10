/*
 * Lets the user pick one of three event categories, edit a code and description, and send that
 * event to the printer after confirmation. The three bool flags and currentEvent together hold the
 * selection. Each of fuoriServizioActive, disattivazioneActive and dismissioneActive highlights
 * its button, sets one flag, fills preset text and maps the choice to an AEEvent through
 * setEventoParamenter. Registering reads and encodes the text fields and asks for confirmation,
 * twice for the DISMISSIONE event. toEvento then sends the notification on a BackgroundWorker
 * behind a WaitOperation dialog and reports the AEResponse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using UtilityRT.Utils;
using UtilityRT.Enum;
using UtilityRT.Message;
using UtilityRTLib.Eventi;
using UtilityRTLib.Utils;
using UtilityRTLib.Enum;
using System.Windows.Input;
using System.Windows.Media;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per EventoPage.xaml
    /// </summary>
    public partial class EventoPage : Page
    {
        /// <summary>
        /// Selection indices understood only by setEventoParamenter; any other value falls back to
        /// the out-of-service event.
        /// </summary>
        private const int EVENTO_FUORI_SERVIZIO = 0;
        private const int EVENTO_DISATTIVAZIONE = 1;
        private const int EVENTO_DISMISSIONE = 2;

        /// <summary>
        /// Once the constructor has run, exactly one of these is true. EventoCodiceBtn_Click uses
        /// them to choose the category offered in the selection dialog.
        /// </summary>
        private bool fuoriServizio;
        private bool disattivazione;
        private bool dismissione;
        /// <summary>
        /// Copies of the text fields. They are refreshed on every register click and read by
        /// toEvento on the worker thread.
        /// </summary>
        private String codice = "";
        private String descrizione = "";

        /// <summary>
        /// The event whose code is sent. It is replaced whenever the category changes, and the
        /// typed code and description are sent alongside it.
        /// </summary>
        private AEEvent currentEvent;

        public EventoPage()
        {
            InitializeComponent();

            // Out-of-service is the default selection. This call fills the code and description
            // fields and sets currentEvent, so the setEventoParamenter call that follows changes
            // nothing.
            fuoriServizioActive();
            setEventoParamenter(EVENTO_FUORI_SERVIZIO);

            // These initial copies are overwritten by RegistraEvento_Click before anything is
            // sent.
            codice = EventoCodiceBtn.Text.Trim();
            descrizione = DescrizioneEvento.Text.Trim();
        }

        /// <summary>
        /// The description is HTML-encoded, so for example "A &amp; B" is sent as "A &amp;amp; B".
        /// A description that is empty after trimming fails the check and shows the warning instead
        /// of a confirmation.
        /// </summary>
        private void RegistraEvento_Click(object sender, RoutedEventArgs e)
        {
            // Prendo contenuti
            codice = EventoCodiceBtn.Text.Trim();
            // Inserisco escape sequence per descrizione
            descrizione = System.Net.WebUtility.HtmlEncode(DescrizioneEvento.Text.Trim());

            // Verifico che codice e descrizione siano valorizzati
            if(codice != "" &&
               codice != null &&
               descrizione != "" &&
               descrizione != null)
            {
                // Faccio invio dell'evento selezionato
                CustomMessageResult confirm =  CustomMessage.ShowYesNo(Window.GetWindow(this),
                                                                        "Evento",
                                                                        "Confermi l'invio dell'evento?");
                // Any result other than Yes cancels without sending.
                if (confirm != CustomMessageResult.Yes)
                    return;

                // Faccio l'invio del file (o eseguo alert se evento dismissione)
                sendEvent();
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this),
                                   CustomMessage.WARNING,
                                   "Attenzione",
                                   "Necessari i campi Codice e Descrizione");
            }
        }

        /**
         *  Metodo per effettuare l'invio dell'evento
         *  ED eseguire alert nel caso in cui sia evento Dismissione
         */
        private void sendEvent()
        {
            // Compares the selected event's code with DISMISSIONE_CODE, ignoring case. Only that
            // event needs this second confirmation after the one in RegistraEvento_Click.
            if (String.Equals(currentEvent.getEventCode(), AEEvent.DISMISSIONE_CODE, StringComparison.OrdinalIgnoreCase))
            {
                CustomMessageResult confirm = CustomMessage.ShowYesNo(Window.GetWindow(this),
                                                                    "Evento",
                                                                    "ATTENZIONE: evento DISMISSIONE selezionato. Confermi l'invio?");
                if (confirm != CustomMessageResult.Yes)
                    return;
                toEvento();
            } 
            else
            {
                toEvento();
            }
        }

        /// <summary>
        /// Sends currentEvent's code together with the user's code and description. The worker
        /// thread reads these fields when it runs, not when the click happened.
        /// </summary>
        private void toEvento()
        {
            Window parentWindow = Window.GetWindow(this);

            WaitOperation waitOperation = new WaitOperation();
            BackgroundWorker waitWorker = new BackgroundWorker();
            waitWorker.DoWork += (snd, ea) =>
            {
                UtilityRTLib.Utils.AEResponse resp = new UtilityRTLib.Utils.AEResponse();
                resp = Utils.GlobalConst.printer.performNotificaEventoSync(false,
                                                                            currentEvent.getEventCode(),
                                                                            codice,
                                                                            descrizione, null);
                ea.Result = resp;
            };
            waitWorker.RunWorkerCompleted += (snd, ea) =>
            {
                // Operazione terminata
                waitOperation.CloseDialog();
                waitOperation.DisposeDialog();
                this.Focus();//Per scatenare evento LostFocus sul textbox
                //Qui ho finito
                if (ea.Error != null)
                {
                    // Error is checked first because reading ea.Result after DoWork threw raises
                    // an exception instead of returning a value.
                    CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "Errore", "Errore Stampante", ea.Error.Message, "");
                    return;
                }
                UtilityRTLib.Utils.AEResponse response = ea.Result as UtilityRTLib.Utils.AEResponse;
                if (response.containsErrors())
                {
                    CustomMessage.Show(Window.GetWindow(this),
                                       CustomMessage.ERROR,
                                       "Errore",
                                       "Errore Stampante",
                                       response.printerErrorMessage,
                                       response.errorCode);

                    return;
                }
                Toast.Show(Window.GetWindow(this), "Evento eseguito correttamente", 3000);
            };
            waitWorker.RunWorkerAsync();
            waitOperation.Show(parentWindow);
        }

        private void FuoriServizioBtn_Click(object sender, MouseButtonEventArgs e)
        {
            fuoriServizioActive();
        }

        private void DisattivazioneBtn_Click(object sender, MouseButtonEventArgs e)
        {
            disattivazioneActive();
        }

        private void DismissioneBtn_Click(object sender, MouseButtonEventArgs e)
        {
            dismissioneActive();
        }

        /// <summary>
        /// Opens the modal selection dialog for the active category, passing this page to it; if no
        /// flag is set, nothing opens.
        /// </summary>
        private void EventoCodiceBtn_Click(object sender, MouseButtonEventArgs e)
        {
            if (fuoriServizio)
            {
                SelectingEventiDialog dialog = new SelectingEventiDialog(Window.GetWindow(this), this, EventiEnum.FUORI_SERVIZIO);
                dialog.ShowDialog();
            } else if(disattivazione)
            {
                SelectingEventiDialog dialog = new SelectingEventiDialog(Window.GetWindow(this), this, EventiEnum.DISATTIVAZIONE);
                dialog.ShowDialog();
            } else if(dismissione)
            {
                SelectingEventiDialog dialog = new SelectingEventiDialog(Window.GetWindow(this), this, EventiEnum.DISMISSIONE);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Gives the selected button the blue background and white text and resets the other two.
        /// All three selection methods follow this pattern.
        /// </summary>
        private void fuoriServizioActive()
        {
            FuoriServizioBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));
            DisattivazioneBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            DismissioneBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));


            FuoriServizioBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor));
            DisattivazioneBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));
            DismissioneBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));


            fuoriServizio = true;
            disattivazione = false;
            dismissione = false;

            // Preset code and description, which the user can overwrite before registering.
            EventoCodiceBtn.Text = "00600";
            DescrizioneEvento.Text = "Memoria esaurita";

            setEventoParamenter(EVENTO_FUORI_SERVIZIO);
        }

        private void disattivazioneActive()
        {
            FuoriServizioBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            DisattivazioneBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));
            DismissioneBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));


            FuoriServizioBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));
            DisattivazioneBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor));
            DismissioneBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));


            fuoriServizio = false;
            disattivazione = true;
            dismissione = false;

            // The DISMISSIONE selection uses the same preset text, so only currentEvent tells the
            // two apart.
            EventoCodiceBtn.Text = "00601";
            DescrizioneEvento.Text = "Altro (descrizione obbligatoria)";

            setEventoParamenter(EVENTO_DISATTIVAZIONE);
        }

        private void dismissioneActive()
        {
            FuoriServizioBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            DisattivazioneBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.panelColor));
            DismissioneBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));


            FuoriServizioBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));
            DisattivazioneBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.blueCustomColor));
            DismissioneBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(GlobalConst.whiteColor));

            fuoriServizio = false;
            disattivazione = false;
            dismissione = true;

            EventoCodiceBtn.Text = "00601";
            DescrizioneEvento.Text = "Altro (descrizione obbligatoria)";

            setEventoParamenter(EVENTO_DISMISSIONE);
        }

        /// <summary>
        /// Maps a selection index to the matching AEEvent from AEEvent.getEvent and stores it in
        /// currentEvent for sendEvent and toEvento.
        /// </summary>
        private void setEventoParamenter(int selectedFunction)
        {
            switch (selectedFunction)
            {
                case EVENTO_FUORI_SERVIZIO:
                    currentEvent = AEEvent.getEvent(AEEvent.FUORI_SERVIZIO_CODE);
                    break;
                case EVENTO_DISATTIVAZIONE:
                    currentEvent = AEEvent.getEvent(AEEvent.DISATTIVAZIONE_CODE);
                    break;
                case EVENTO_DISMISSIONE:
                    currentEvent = AEEvent.getEvent(AEEvent.DISMISSIONE_CODE);
                    break;
                // An unknown index selects the out-of-service event rather than leaving
                // currentEvent unchanged.
                default:
                    currentEvent = AEEvent.getEvent(AEEvent.FUORI_SERVIZIO_CODE);
                    break;
            }
        }
    }
}
