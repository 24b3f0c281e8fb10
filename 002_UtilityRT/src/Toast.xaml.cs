/*
 * A short-lived notification window centred horizontally on its owner and placed near the owner's
 * bottom edge. The constructor fades it in over 200 ms and starts a BackgroundWorker that waits
 * `timeout` milliseconds. The worker then reports progress so that the fade-out runs on the UI
 * thread, and waits 200 ms more. When it completes, the window drops its owner subscriptions and
 * closes. While the toast is open, the owner's LocationChanged and SizeChanged events keep it
 * positioned. The static Show builds and displays one in a single call.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Brushes = System.Windows.Media.Brushes;

namespace UtilityRT
{
    /// <summary>
    /// Logica di interazione per Toast.xaml
    /// </summary>
    public partial class Toast : Window
    {
        #region Variabili

        /// <summary>
        /// The fade-out lasts 200 ms, matching the worker's final 200 ms sleep, so the window is
        /// fully transparent before Close runs.
        /// </summary>
        private DoubleAnimation fIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200));
        private DoubleAnimation fOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(200));

        #endregion

        #region Eventi

        /// <summary>
        /// This runs on Loaded, after layout, so ActualWidth and ActualHeight hold real sizes.
        /// Example: an owner at (100,50) of 800x600 with a 200x40 toast gives Left=100+400-100=400
        /// and Top=50+600-8-40-30=572, which leaves 38 px below the toast. When the owner is
        /// maximized, Owner.Left and Owner.Top are not added.
        /// </summary>
        private void Page_Loader(object sender, RoutedEventArgs e)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            if (Owner.WindowState == WindowState.Maximized)
            {
                Left = Owner.ActualWidth / 2 - this.ActualWidth / 2;
                Top = Owner.ActualHeight - 8 - this.ActualHeight - 30;
            }
            else
            {
                Left = Owner.Left + Owner.ActualWidth / 2 - this.ActualWidth / 2;
                Top = Owner.Top + Owner.ActualHeight - 8 - this.ActualHeight - 30;
            }

            // A radius of half the height makes both ends fully rounded.
            border.CornerRadius = new CornerRadius(ActualHeight / 2);
        }

        #region Gestione finestra

        /// <summary>
        /// Unlike the other two placement routines, this one always uses the non-maximized formula.
        /// </summary>
        private void LocationChanged_Owner(object sender, EventArgs e)
        {
            Left = Owner.Left + Owner.ActualWidth / 2 - this.ActualWidth / 2;
            Top = Owner.Top + Owner.ActualHeight - 8 - this.ActualHeight - 30;
        }

        private void SizeChanged_Owner(object sender, EventArgs e)
        {
            if (Owner.WindowState == WindowState.Maximized)
            {
                Left = Owner.ActualWidth / 2 - this.ActualWidth / 2;
                Top = Owner.ActualHeight - 8 - this.ActualHeight - 30;
            }
            else
            {
                Left = Owner.Left + Owner.ActualWidth / 2 - this.ActualWidth / 2;
                Top = Owner.Top + Owner.ActualHeight - 8 - this.ActualHeight - 30;
            }
        }

        #endregion

        #endregion

        #region Funzioni

        public Toast(Window owner, String text, Int32 timeout)
        {
            Owner = owner;
            InitializeComponent();

            this.Loaded += Page_Loader;
            // These subscriptions keep the toast centered near the owner's bottom while the owner
            // moves or resizes; they are removed when the toast closes.
            owner.LocationChanged += LocationChanged_Owner;
            owner.SizeChanged += SizeChanged_Owner;

            txt.Text = text.Trim();

            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            // DoWork runs off the UI thread, so sleeping here does not freeze the interface.
            // ReportProgress raises ProgressChanged back on the thread that created the worker,
            // where the animation may be started.
            bw.DoWork += (snd, ea) =>
            {
                Thread.Sleep(timeout);
                bw.ReportProgress(50);
                Thread.Sleep(200);
            };
            bw.ProgressChanged += (snd, ea) =>
            {
                this.BeginAnimation(Window.OpacityProperty, fOut);
            };
            // RunWorkerCompleted also runs on the creating thread. Unsubscribing here stops the
            // closed toast from reacting to later owner moves.
            bw.RunWorkerCompleted += (snd, ae) =>
            {
                owner.LocationChanged -= LocationChanged_Owner;
                owner.SizeChanged -= SizeChanged_Owner;
                this.Close();
            };
            bw.RunWorkerAsync();

            // The fade-in starts before the window is shown, so it appears starting from opacity
            // 0.
            this.BeginAnimation(Window.OpacityProperty, fIn);
        }

        public static void Show(Window owner, String text, Int32 timeout)
        {
            new Toast(owner, text, timeout).Show();
        }

        #endregion
    }
}
