/*
 * Displays a WaitForm for an owner window and lets the caller close it later. Show does nothing
 * while a form is held, CloseDialog closes it, and DisposeDialog clears the references so a later
 * Show can create a new form.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Threading;

namespace UtilityRT
{
    public class WaitOperation
    {
        #region Variabili

        private static readonly Object _locker = new Object();
        private WaitForm wait;
        private Thread showThread;

        #endregion

        public void Show(Window owner)
        {
            if (wait != null)
                return;

            wait = new WaitForm(owner);
            showThread = new Thread(ShowDialog);
            showThread.IsBackground = true;
            showThread.SetApartmentState(ApartmentState.STA);
            showThread.Start(owner);
        }

        /// <summary>
        /// The new thread immediately calls Invoke on the owner's dispatcher. ShowDialog then runs
        /// modally on the owner's UI thread, and this thread blocks until it returns.
        /// </summary>
        void ShowDialog(Object owner)
        {
            Window win = owner as Window;
            if (win != null)
                win.Dispatcher.Invoke(new MethodInvoker(() =>
                {
                    if (wait != null)
                        wait.ShowDialog();
                }));
        }

        public void CloseDialog()
        {
            if (wait != null)
                wait.Close();
        }

        public void DisposeDialog()
        {
            if (wait != null)
            {
                wait = null;
                showThread = null;
            }
        }
    }
}
