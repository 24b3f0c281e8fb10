using System;
using System.Windows;
using UtilityRTLib;

namespace UtilityRT
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : Window
    {
        // context ricorda il riferimento alla finestra principale del programma
        private MainWindow context;
        // la password fornita dall'operatore
        private string password;

        // evento se il dato viene inserito correttamente
        public event System.EventHandler<PasswordEventArgs> OnPasswordSetted;

        public PasswordDialog(MainWindow Context)
        {
            // Owner is set before InitializeComponent, so the dialog can centre on the main window
            // through CenterOwner.
            Owner = Context;
            InitializeComponent();

            context = Context;

            /* ad init di classe focus automatico sulla password */
            this.Loaded += delegate(object snd, RoutedEventArgs ea)
            {
                this.passwordField.Focus();
            };


        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // No check happens here. Whatever is typed, even an empty string, is passed to the
            // handlers, which decide whether it is correct.
            password = passwordField.Password;
            PasswordSetted(new PasswordEventArgs(password));
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // funzione che solleva l'evento per far comprendere all'owner che la password è stata settata
        protected virtual void PasswordSetted(PasswordEventArgs ea)
        {
            EventHandler<PasswordEventArgs> handler = OnPasswordSetted;
            if (handler != null)
            {
                handler(this, ea);
            }
        }
    }
}
