using System;
using System.Windows;

namespace UtilityRT
{
    /// <summary>
    /// Logica di interazione per LoadingOperation.xaml: the modal progress window of a firmware
    /// update, moved by the worker's ProgressChanged and closed by its RunWorkerCompleted.
    /// </summary>
    public partial class LoadingOperation : Window
    {
        public LoadingOperation(Window owner)
        {
            Owner = owner;
            InitializeComponent();
        }

        public void setProgeress(int value)
        {
            progressBar.Value = value;
        }

        public void setText(String text)
        {
            txtOperation.Text = text;
        }
    }
}
