using System.Windows;

namespace UtilityRT
{
    /// <summary>
    /// Logica di interazione per WaitForm.xaml: the borderless spinner that WaitOperation shows
    /// modally over its owner while a background worker runs.
    /// </summary>
    public partial class WaitForm : Window
    {
        public WaitForm(Window owner)
        {
            Owner = owner;
            InitializeComponent();
        }
    }
}
