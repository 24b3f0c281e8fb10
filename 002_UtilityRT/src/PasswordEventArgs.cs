/*
 * Carries a password string from the password dialogs to subscribers of their events.
 */
using System;

namespace UtilityRT
{
    public class PasswordEventArgs : EventArgs
    {
        public string password { get; set; }

        public PasswordEventArgs(string password)
        {
            this.password = password;
        }
    }
}
