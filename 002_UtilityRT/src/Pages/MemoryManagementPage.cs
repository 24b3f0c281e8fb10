/*
 * Lets the user toggle the printer's memory access and change its password. The flag
 * memoryAccessFree mirrors the printer state: it is re-read each time the page becomes visible. A
 * toggle sends the opposite command and flips the flag only when the printer accepts it, so the
 * button label names the action the next click performs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using UtilityRT.Utils;
using UtilityRT.Message;
using UtilityRT.Log;

using UtilityRTLib.ResponseApi;
using System.Windows.Interop;

namespace UtilityRT.Pages
{
    /// <summary>
    /// Logica di interazione per MemoryManagementPage.xaml
    /// </summary>
    public partial class MemoryManagementPage : Page
    {
        /// <summary>
        /// True means access is currently enabled, and the button then offers to disable it.
        /// </summary>
        private bool memoryAccessFree = true;

        public MemoryManagementPage()
        {
            InitializeComponent();
        }

        private void ChangeMemoryAccess(object sender, RoutedEventArgs e)
        {
            APIReadResponse res;
            if (memoryAccessFree)
                res = GlobalConst.printer.sendCommandAndResponse(UtilityRTLib.CommandList.CMD_DISACTIVATE_MEMORY_ACCESS);
            else
                res = GlobalConst.printer.sendCommandAndResponse(UtilityRTLib.CommandList.CMD_ACTIVATE_MEMORY_ACCESS);
            // Success needs both a zero error code and no "ERR" in the printer's reply; on failure
            // the flag and label keep their previous values.
            if (res.errorCode == 0 && !res.printerResponse.Contains("ERR"))
            {
                memoryAccessFree = !memoryAccessFree;
                if (memoryAccessFree)
                    btMemoryText.Text = "DISABILITA ACCESSO\nALLE MEMORIE";
                else
                    btMemoryText.Text = "ABILITA ACCESSO\nALLE MEMORIE";

                Toast.Show(Window.GetWindow(this), "ACCESSO ALLE MEMORIE " + (memoryAccessFree ? "ABILITATO" : "DISABILITATO"), 2000);
            }
            else
            {
                CustomMessage.Show(Window.GetWindow(this), CustomMessage.ERROR, "ERRORE", "Impossibile modificare l'accesso alle memorie", res.errorDesc, "Error Code: " + res.errorCode);
            }
        }

        private void ChangePassword(object sender, RoutedEventArgs e)
        {
            PasswordChangeDialog diag = new PasswordChangeDialog(Window.GetWindow(this));
            // The handler is attached before ShowDialog, so it is already in place while the modal
            // dialog runs.
            diag.OnPasswordSetted += (snd, ea) =>
            {
                Toast.Show(Window.GetWindow(this), "Password cambiata correttamente", 2000);
            };

            diag.ShowDialog();
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                String text = "DISABILITA ACCESSO\nALLE MEMORIE";
                APIReadResponse res = GlobalConst.printer.sendCommandAndResponse(UtilityRTLib.CommandList.CMD_CHECK_MEMORY_ACCESS);
                // Only an 8-character response ending in "0" counts as access disabled. Anything
                // else counts as access enabled, matching the label.
                memoryAccessFree = true;
                if (res.printerResponse.Length == 8 && res.printerResponse.Substring(7).Equals("0"))
                {
                    text = "ABILITA ACCESSO\nALLE MEMORIE";
                    memoryAccessFree = false;
                }

                btMemoryText.Text = text;
            }
        }
    }
}
