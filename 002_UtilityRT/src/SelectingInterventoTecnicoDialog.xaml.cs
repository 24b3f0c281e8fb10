/*
 * A picker window that sets the intervention code on an InterventoTecnicoPage. Each of the six
 * click handlers writes one fixed numbered label into the text of the page's CodiceInterventoBtn
 * and then closes the window, so one click both records the choice and dismisses the picker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UtilityRT.Pages;

namespace UtilityRT
{
    /// <summary>
    /// Logica di interazione per SelectingInterventoTecnicoDialog.xaml
    /// </summary>
    public partial class SelectingInterventoTecnicoDialog : Window
    {
        #region Variabili

        /// <summary>
        /// The page whose CodiceInterventoBtn receives the chosen label. It is set once in the
        /// constructor and read by every handler, so a null page makes any click throw.
        /// </summary>
        private InterventoTecnicoPage ctx;

        #endregion

        #region Funzioni

        public SelectingInterventoTecnicoDialog(Window Owner, InterventoTecnicoPage page)
        {
            this.Owner = Owner;
            InitializeComponent();
            ctx = page;

        }

        #endregion

        #region Eventi

        #region Codice Intervento

        /// <summary>
        /// Each handler follows the same two steps: write the label, then close. The label keeps
        /// its leading number ("1." to "6."), so the page gets both the code and its description in
        /// one string.
        /// </summary>
        private void Cit1_Click(object sender, MouseButtonEventArgs e)
        {
            ctx.CodiceInterventoBtn.Text = "1. Manutenzione";
            this.Close();
        }

        private void Cit2_Click(object sender, MouseButtonEventArgs e)
        {
            ctx.CodiceInterventoBtn.Text = "2. Sostituzione memoria al dettaglio";
            this.Close();
        }

        private void Cit3_Click(object sender, MouseButtonEventArgs e)
        {
            ctx.CodiceInterventoBtn.Text = "3. Verifica periodica positiva";
            this.Close();
        }

        private void Cit4_Click(object sender, MouseButtonEventArgs e)
        {
            ctx.CodiceInterventoBtn.Text = "4. Verifica periodica negativa";
            this.Close();
        }

        private void Cit5_Click(object sender, MouseButtonEventArgs e)
        {
            ctx.CodiceInterventoBtn.Text = "5. Verifica periodica ritiro apparecchio";
            this.Close();
        }

        private void Cit6_Click(object sender, MouseButtonEventArgs e)
        {
            ctx.CodiceInterventoBtn.Text = "6. Altro";
            this.Close();
        }

        #endregion

        #endregion

    }
}
