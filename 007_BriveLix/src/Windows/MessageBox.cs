/*
 * Builds modal dialogs on Window_InputBox2 to stand in for the WPF MessageBox, in two forms. The
 * first shows only the middle button and returns the dialog's own
 * Window_InputBox2.MessageBoxResult. The second spreads a standard MessageBoxButton choice over up
 * to three buttons and turns the button that was clicked back into a standard MessageBoxResult.
 * Both forms fill the dialog in the same order: owner, title and text, the three Button models,
 * their DataContext on the dialog's three Button controls, a collapsed text box, and then a modal
 * show. The shorter overloads only supply defaults and forward to the fuller ones.
 */
using System;
using System.Windows;

namespace BriveLix.Windows {
    /// <summary>
    /// Inside the BriveLix.Windows namespace this class takes precedence over
    /// System.Windows.MessageBox, so plain MessageBox.Show calls there, as in the About window,
    /// reach these overloads.
    /// </summary>
    public class MessageBox {
        #region Show
        /// <summary>
        /// Single-button form: slots 1 and 3 are hidden, so only the middle button with
        /// Button_Content shows.
        /// </summary>
        public static Window_InputBox2.MessageBoxResult Show(
            Window Owner,
            string MessageText,
            string Window_Title,
            string Button_Content = "%Okay%"
        ) {
            // The comparison is exact, so the default, or the literal "%Okay%" passed in, becomes
            // the localized "Okay"; any other value, even an empty one, is shown as it is.
            if( Button_Content == "%Okay%" )  Button_Content = LocalizeHelper.GetLocalizedValue<string>("Okay");
            // ------------------------------
            Window_InputBox2 window_InputBox = new Window_InputBox2();
            //--------------------------------
            Window_InputBox2.Button button1 = new Window_InputBox2.Button() {
                Visibility = Visibility.Hidden
            };
            // The lambda captures window_InputBox, so a click sets DialogResult on this same
            // instance, which closes the modal dialog.
            Window_InputBox2.Button button2 = new Window_InputBox2.Button() {
                Content = Button_Content,
                Action = new Action(() => window_InputBox.DialogResult = true)
            };
            Window_InputBox2.Button button3 = new Window_InputBox2.Button() {
                Visibility = Visibility.Hidden
            };

            window_InputBox.Owner = Owner;
            // An ownerless dialog is made topmost instead of being tied to a parent window.
            if( Owner == null )  window_InputBox.Topmost = true;
            //--------------------------------
            window_InputBox.Window_Title = Window_Title;
            window_InputBox.MessageText = MessageText;
            //--------------------------------
            window_InputBox.button1 = button1;
            // The models are both stored on the dialog and used as the DataContext of its
            // controls, slot 1 going to Button1 and so on; swapping these pairs would move
            // captions and actions between buttons.
            window_InputBox.button2 = button2;
            window_InputBox.button3 = button3;
            //--------------------------------
            window_InputBox.Button1.DataContext = button1;
            window_InputBox.Button2.DataContext = button2;
            window_InputBox.Button3.DataContext = button3;
            //--------------------------------
            window_InputBox.TextBox_Visibility = Visibility.Collapsed;
            //--------------------------------
            window_InputBox.ShowDialog();
            // ShowDialog blocks until the dialog closes, so messageBoxResult is read only after a
            // button has been handled; its value is set inside Window_InputBox2.
            return window_InputBox.messageBoxResult;
        }
        public static Window_InputBox2.MessageBoxResult Show(
            Window Owner,
            string MessageText
        ) {
            // Passes an empty title and the sentinel, so the button caption becomes the localized
            // "Okay".
            return Show(Owner, MessageText, "", "%Okay%");
        }

        public static Window_InputBox2.MessageBoxResult Show(
            string MessageText
        ) {
            // Ownerless call: the null-owner branch above makes the dialog topmost.
            return Show((Window) null, MessageText);
        }
        public static MessageBoxResult Show(
            Window Owner,
            string MessageText,
            string Window_Title,
            MessageBoxButton messageBoxButton
        ) {
            // Forwards with no checkbox text and discards the checkbox state.
            return Show(Owner, MessageText, Window_Title, messageBoxButton, null, out _);
        }
        /// <summary>
        /// Standard-buttons form. Slots fill from the left: OK uses button1 only, OKCancel and
        /// YesNo use button1 and button2, and YesNoCancel uses all three. Unused slots are
        /// collapsed, not hidden.
        /// </summary>
        public static MessageBoxResult Show(
            Window Owner,
            string MessageText,
            string Window_Title,
            MessageBoxButton messageBoxButton,
            string checkboxText,
            out bool checkboxIsChecked
        ) {
            Window_InputBox2 window_InputBox = new Window_InputBox2();
            // checkboxText is passed through as given, including the null sent by the
            // four-argument overload.
            window_InputBox.CheckBoxText = checkboxText;
            //--------------------------------
            Window_InputBox2.Button button1 = new Window_InputBox2.Button();
            Window_InputBox2.Button button2 = new Window_InputBox2.Button();
            Window_InputBox2.Button button3 = new Window_InputBox2.Button();
            // A MessageBoxButton value not listed here leaves all three models without captions or
            // actions set here.
            switch( messageBoxButton ) {
                case MessageBoxButton.OK:
                    button2.Visibility = Visibility.Collapsed;
                    button3.Visibility = Visibility.Collapsed;
                    //--
                    button1.Content = LocalizeHelper.GetLocalizedValue<string>("Okay");
                    button1.Action = new Action(() => window_InputBox.DialogResult = true);
                    break;
                case MessageBoxButton.OKCancel:
                    button3.Visibility = Visibility.Collapsed;
                    //--
                    button1.Content = LocalizeHelper.GetLocalizedValue<string>("Okay");
                    button2.Content = LocalizeHelper.GetLocalizedValue<string>("Cancel");
                    button1.Action = new Action(() => window_InputBox.DialogResult = true);
                    // Every button, Cancel and No included, only sets DialogResult to true; which
                    // button was pressed is read afterwards from messageBoxResult and not from
                    // DialogResult.
                    button2.Action = new Action(() => window_InputBox.DialogResult = true);
                    break;
                case MessageBoxButton.YesNo:
                    button3.Visibility = Visibility.Collapsed;
                    //--
                    button1.Content = LocalizeHelper.GetLocalizedValue<string>("Yes");
                    button2.Content = LocalizeHelper.GetLocalizedValue<string>("No");
                    button1.Action = new Action(() => window_InputBox.DialogResult = true);
                    button2.Action = new Action(() => window_InputBox.DialogResult = true);
                    break;
                case MessageBoxButton.YesNoCancel:
                    button1.Content = LocalizeHelper.GetLocalizedValue<string>("Yes");
                    button2.Content = LocalizeHelper.GetLocalizedValue<string>("No");
                    button3.Content = LocalizeHelper.GetLocalizedValue<string>("Cancel");
                    button1.Action = new Action(() => window_InputBox.DialogResult = true);
                    button2.Action = new Action(() => window_InputBox.DialogResult = true);
                    button3.Action = new Action(() => window_InputBox.DialogResult = true);
                    break;
            }

            window_InputBox.Owner = Owner;
            // Without an owner the dialog gets a taskbar entry, is centred on the screen and, just
            // before it is shown, made topmost.
            if( Owner == null ) {
                window_InputBox.ShowInTaskbar = true;
                window_InputBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            //--------------------------------
            window_InputBox.Window_Title = Window_Title;
            window_InputBox.MessageText = MessageText;
            //--------------------------------
            window_InputBox.button1 = button1;
            window_InputBox.button2 = button2;
            window_InputBox.button3 = button3;
            //--------------------------------
            window_InputBox.Button1.DataContext = button1;
            window_InputBox.Button2.DataContext = button2;
            window_InputBox.Button3.DataContext = button3;
            //--------------------------------
            window_InputBox.TextBox_Visibility = Visibility.Collapsed;
            //--------------------------------
            if( Owner == null )  window_InputBox.Topmost = true;
            window_InputBox.ShowDialog();
            // The checkbox state is copied out whichever button closed the dialog.
            checkboxIsChecked = window_InputBox.CheckBoxIsChecked;
            // OK returns OK without checking the click. OKCancel returns OK only for button1 and
            // Cancel for anything else. YesNo and YesNoCancel map button1, button2 and button3 to
            // Yes, No and Cancel; a result with no match breaks out to None.
            switch( messageBoxButton ) {
                case MessageBoxButton.OK:
                    return MessageBoxResult.OK;
                case MessageBoxButton.OKCancel:
                    if( window_InputBox.messageBoxResult == Window_InputBox2.MessageBoxResult.button1 )  return MessageBoxResult.OK;
                    return MessageBoxResult.Cancel;
                case MessageBoxButton.YesNo:
                    switch( window_InputBox.messageBoxResult ) {
                        case Window_InputBox2.MessageBoxResult.button1:
                            return MessageBoxResult.Yes;
                        case Window_InputBox2.MessageBoxResult.button2:
                            return MessageBoxResult.No;
                    }
                    break;
                case MessageBoxButton.YesNoCancel:
                    switch( window_InputBox.messageBoxResult ) {
                        case Window_InputBox2.MessageBoxResult.button1:
                            return MessageBoxResult.Yes;
                        case Window_InputBox2.MessageBoxResult.button2:
                            return MessageBoxResult.No;
                        case Window_InputBox2.MessageBoxResult.button3:
                            return MessageBoxResult.Cancel;
                    }
                    break;
            }
            // Reached by YesNo or YesNoCancel when no button matches, or by an unhandled
            // MessageBoxButton value.
            return MessageBoxResult.None;
        }
        public static MessageBoxResult Show(
            string MessageText,
            string Window_Title,
            MessageBoxButton messageBoxButton
        ) {
            // Ownerless forward: the dialog is centred on screen, shown in the taskbar and made
            // topmost.
            return Show((Window) null, MessageText, Window_Title, messageBoxButton);
        }
        #endregion
    }

}
