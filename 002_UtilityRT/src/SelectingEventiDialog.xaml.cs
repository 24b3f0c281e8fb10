/*
 * Lets the operator pick an event for an EventoPage. The constructor shows only the panel that
 * matches the EventiEnum value it is given. Each click handler writes a fixed code and description
 * into the page's EventoCodiceBtn and DescrizioneEvento controls, then closes the dialog. The page
 * reference must be set before any handler runs, and the constructor does this.
 */
using System.Windows;
using System.Windows.Controls;
using UtilityRT.Enum;

namespace UtilityRT
{
    /// <summary>
    /// Interaction logic for SelectingEventiDialog.xaml
    /// </summary>
    public partial class SelectingEventiDialog : Window
    {
        // context ricorda il riferimento alla finestra principale del programma
        private Pages.EventoPage ctx;

        // contesto di esecuzione
        private EventiEnum evento;

        public SelectingEventiDialog(Window Owner, Pages.EventoPage ctx, EventiEnum eventoIndex)
        {
            this.Owner = Owner;
            InitializeComponent();
            this.ctx = ctx;
            this.evento = eventoIndex;
            this.setWindows();
        }

        /// <summary>
        /// Called from the constructor after evento is set, since the switch reads it.
        /// </summary>
        private void setWindows()
        {


            // Only the matching panel is set Visible; any other value falls to the default branch
            // and makes nothing visible here.
            switch (evento)
            {
                case EventiEnum.FUORI_SERVIZIO:
                    EventoFuoriServizioPanel.Visibility = Visibility.Visible;
                    break;

                case EventiEnum.DISATTIVAZIONE:
                    EventoDisattivazionePanel.Visibility = Visibility.Visible;
                    break;

                case EventiEnum.DISMISSIONE:
                    EventoDismissionePanel.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }


        }

        private void FuoriServizioEvento_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each handler overwrites both page fields, so the last pick replaces any earlier one.
            ctx.EventoCodiceBtn.Text = "00600";
            ctx.DescrizioneEvento.Text = "Memoria esaurita";
            // Closing right after writing means one click selects one event; the dialog keeps no
            // result of its own.
            this.Close();
        }

        private void FuoriServizioEvento_2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ctx.EventoCodiceBtn.Text = "00601";
            ctx.DescrizioneEvento.Text = "Altro (descrizione obbligatoria)";
            this.Close();
        }

        private void FuoriServizioEvento_3(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ctx.EventoCodiceBtn.Text = "00607";
            ctx.DescrizioneEvento.Text = "Malfunzionamento";
            this.Close();
        }

        private void FuoriServizioEvento_4(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ctx.EventoCodiceBtn.Text = "00608";
            ctx.DescrizioneEvento.Text = "Magazzino";
            this.Close();
        }

        private void DisattivazioneEvento_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same code and text as FuoriServizioEvento_2; this entry appears under all three
            // panels.
            ctx.EventoCodiceBtn.Text = "00601";
            ctx.DescrizioneEvento.Text = "Altro (descrizione obbligatoria)";
            this.Close();
        }

        private void DisattivazioneEvento_2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ctx.EventoCodiceBtn.Text = "00603";
            ctx.DescrizioneEvento.Text = "Cessione";
            this.Close();
        }

        private void DisattivazioneEvento_3(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ctx.EventoCodiceBtn.Text = "00604";
            ctx.DescrizioneEvento.Text = "Furto";
            this.Close();
        }

        private void DismissioneEvento_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Third use of the shared 00601 entry, here under the Dismissione panel.
            ctx.EventoCodiceBtn.Text = "00601";
            ctx.DescrizioneEvento.Text = "Altro (descrizione obbligatoria)";
            this.Close();
        }

        private void DismissioneEvento_2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ctx.EventoCodiceBtn.Text = "00606";
            ctx.DescrizioneEvento.Text = "Smaltimento";
            this.Close();
        }

        private void DismissioneEvento_3(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Codes keep their leading zeros because they are written as text, not as numbers.
            ctx.EventoCodiceBtn.Text = "00609";
            ctx.DescrizioneEvento.Text = "Memoria di riepilogo esaurita";
            this.Close();
        }
    }
}
