using System.Windows.Controls;

namespace UtilityRT.Resources
{
    /// <summary>
    /// Logica di interazione per ProgressCircle.xaml
    /// </summary>
    public partial class ProgressCircle : UserControl
    {
        /// <summary>
        /// Both rings start spinning from their Loaded triggers in XAML.
        /// </summary>
        public ProgressCircle()
        {
            InitializeComponent();
        }
    }
}
