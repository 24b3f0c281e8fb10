/*
 * Lets the operator replace the stored password. The constructor reads the current one from the
 * local SQLite store, or takes the GlobalConst default when none is stored. Ok_Click checks the
 * old value, validates the new pair, asks for confirmation, writes the new value back and raises
 * OnPasswordSetted before closing. Each database access opens its own DBSqliteManager and closes
 * it right after use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UtilityRT.Message;
using UtilityRT.Utils;
using UtilityRTLib;
using System;

namespace UtilityRT
{
    /// <summary>
    /// Interaction logic for PasswordChangeDialog.xaml
    /// </summary>
    public partial class PasswordChangeDialog : Window
    {
        /// <summary>
        /// Reference value that the typed old password is compared with; replaced by the
        /// GlobalConst default when the stored one is null or empty.
        /// </summary>
        private String dbPasswd = "";

        public event EventHandler<PasswordEventArgs> OnPasswordSetted;

        public PasswordChangeDialog(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            /* recupero la password di default dalla mamoria locale */
            DBSqliteManager dbManager = new DBSqliteManager();
            dbPasswd = dbManager.getMemoryPasswd();
            dbManager.closeConn();

            if (String.IsNullOrEmpty(dbPasswd))
                dbPasswd = GlobalConst.passwordMenuTecnico;
        }

        // funzione che solleva l'evento per far comprendere all'owner che la password è stata settata
        protected virtual void PasswordChanged(PasswordEventArgs ea)
        {
            // Copying the event to a local before the null check keeps a handler removed in
            // between from causing a null call.
            EventHandler<PasswordEventArgs> handler = OnPasswordSetted;
            if (handler != null)
            {
                handler(this, ea);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            String oldPassword = passwordField.Password;
            String newPassword = newPasswordField.Password;
            String newPasswordChack = newPpasswordFieldCheck.Password;

            // Exact, case-sensitive match against the stored or default password.
            if (oldPassword.Equals(dbPasswd))
            {
                // Length counts characters: "abc123" (6) passes, while "abc12" (5) gets the error
                // below.
                if (!String.IsNullOrEmpty(newPassword) && newPassword.Length >= 6)
                {
                    if (newPassword.Equals(newPasswordChack))
                    {
                        // Only a Yes answer saves; No leaves the dialog open with the fields as
                        // typed.
                        if (CustomMessage.ShowYesNo(this, "Conferma cambio Password", "Si desidera effettuare il cambio password?") == CustomMessageResult.Yes)
                        {
                            /* aggiorno la password nella memoria locale */
                            DBSqliteManager dbManager = new DBSqliteManager();
                            // The event is raised after this write, so subscribers get a value
                            // that is already stored.
                            dbManager.UpdateMemoryPasswd(newPassword);
                            dbManager.closeConn();

                            // lancio l'evento di password cambiata
                            PasswordChanged(new PasswordEventArgs(newPassword));

                            // chiudo il dialog
                            this.Close();
                        }
                    }
                    else
                    {
                        CustomMessage.Show(this, CustomMessage.WARNING, "Attenzione", "Le password inserite non coincidono");
                        newPasswordField.Foreground = Brushes.Red;
                        newPpasswordFieldCheck.Foreground = Brushes.Red;
                    }
                }
                else
                {
                    CustomMessage.Show(this, CustomMessage.ERROR, "ERRORE", "La nuova password deve contenere almeno 6 caratteri");
                }
            }
            else
            {
                CustomMessage.Show(this, CustomMessage.ERROR, "ERRORE", "La Password inserita non è corretta");
            }
        }
    }
}
