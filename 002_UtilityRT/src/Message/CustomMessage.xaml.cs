/*
 * Builds a modal message window whose layout depends on an integer type: an error icon, a warning
 * icon, or a yes/no choice. The static Show overloads and ShowYesNo each construct the window and
 * block on ShowDialog until it closes. ShowYesNo turns the dialog result into a
 * CustomMessageResult. For the non-choice layouts, an optional detail panel carries extra text and
 * an error code, and Return or Escape closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UtilityRT.Message
{
    /// <summary>
    /// Interaction logic for CustomMessage.xaml
    /// </summary>
    public partial class CustomMessage : Window
    {
        public const int ERROR = 0;
        public const int WARNING = 1;
        /// <summary>
        /// Private, so code outside this class reaches the yes/no layout through ShowYesNo rather
        /// than by this name.
        /// </summary>
        private const int CHOOSE = 2;

        public CustomMessage(Window owner, int type, String Title, String Message, String detailMsg, String detailErr)
        {
            this.Owner = owner;
            InitializeComponent();
            switch (type)
            {
                case ERROR:
                    Error.Visibility = Visibility.Visible;
                    break;
                case WARNING:
                    Warning.Visibility = Visibility.Visible;
                    break;
                case CHOOSE:
                    btDetail.Visibility = Visibility.Hidden;
                    btOK.Visibility = Visibility.Hidden;
                    btYes.Visibility = Visibility.Visible;
                    btNo.Visibility = Visibility.Visible;
                    break;
                // Any type value other than 0, 1 or 2 (for example 5) falls back to the warning
                // layout.
                default :
                    Warning.Visibility = Visibility.Visible;
                    break;
            }

            if (type != CHOOSE)
            {
                // The detail button is hidden when detailMsg is null, or when detailMsg is empty
                // and detailErr is null or empty; detailMsg "" with detailErr "E1" still shows it.
                if (detailMsg == null || (detailMsg != null && detailMsg.Equals("") && (detailErr == null || detailErr.Equals(""))))
                {
                    btDetail.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (detailErr == null)
                    {
                        detailErr = "";
                    }
                    DetailDesc.Text = detailMsg;
                    DetailErrCode.Text = detailErr;
                }

                // The key handler is attached only for error and warning layouts, so in the yes/no
                // layout Return and Escape do not close the window through it.
                this.KeyDown += new KeyEventHandler(CustomMessage_KeyDown);
            }
            title.Text = Title;
            message.Text = Message;
        }

        private void CustomMessage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                Close();
            }
        }

        public static void Show(Window owner, int Type, String Title, String Message)
        {
            new CustomMessage(owner,Type, Title, Message, null, null).ShowDialog();
        }
        public static void Show(Window owner, int Type, String Title, String Message, String detailMsg, String detailErr)
        {
            new CustomMessage(owner, Type, Title, Message, detailMsg, detailErr).ShowDialog();
        }

        public static CustomMessageResult ShowYesNo(Window owner, String Title, String Message)
        {
            // ShowDialog returns a nullable bool, so false and null (window closed any other way)
            // both map to No.
            if (new CustomMessage(owner, CHOOSE, Title, Message, null, null).ShowDialog() == true)
                return CustomMessageResult.Yes;
            else
                return CustomMessageResult.No;
        }
        private void btDetail_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Visible becomes Visible; Collapsed also removes the panel from
            // layout space.
            Detail.Visibility = Detail.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            // True is the value ShowYesNo reads as Yes.
            DialogResult = true;
            Close();
        }

        private void btNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    public enum CustomMessageResult
    {
        Yes, No
    }
}
