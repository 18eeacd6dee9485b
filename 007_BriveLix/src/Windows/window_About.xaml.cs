/*
 * Backs the About window. It binds to the main window's shared Variable object, labels three
 * option buttons by whether they are still enabled, and builds a copyable text for requesting an
 * activation key. It also runs key activation against whichever device type ConnectionHelper
 * reports. Each device case follows the same steps: ask for a key in a Window_InputBox2, send it
 * with devicDecrypt, report a NACK reply as an invalid key, otherwise read the device's user
 * information and update the firmware text, the button states and the static option flags on
 * ConnectionHelper. The constructor requires an Owner that is a MainWindow.
 */
using Connection;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WBP_Office;
using WBP_Office_Vascular;
using BriveLix.Lang;

namespace BriveLix.Windows {
    /// <summary>
    /// Window_About.xaml 的互動邏輯
    /// </summary>
    public partial class About:Window {
        /// <summary>
        /// Hidden when the general language setting is zh_CN, visible for every other value; it is
        /// set once in the constructor and, as a plain auto-property, raises no change notice.
        /// </summary>
        public Visibility UserManual_Button_Visibility { get; set; }
        /// <summary>
        /// The same instance the main window holds, so the button states and firmware text written
        /// here are shared with it.
        /// </summary>
        private readonly Variable Variable;
        public About(Window Owner) {
            InitializeComponent();

            this.Owner = Owner;

            // Owner must be a MainWindow: any other window type throws InvalidCastException here,
            // and a null Owner throws NullReferenceException on .v.
            Variable = (( MainWindow ) Owner).v;
            DataContext = Variable;

            string lang = App.Settings.General.Lang;
            // An enabled button means the option is not active yet, so it reads the localized
            // "Activate"; a disabled one reads "Activated".
            Variable.Type3_Button_Content = Variable.Type3_Button_IsEnable == true ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");
            Variable.Type2_Button_Content = Variable.Type2_Button_IsEnable == true ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");
            Variable.Type1_Button_Content = Variable.Type1_Button_IsEnable == true ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");

            // The match is exact and case-sensitive, so zh_CN hides the manual button while zh_TW
            // or any other value shows it; a null Lang would throw here.
            UserManual_Button_Visibility = lang.Equals("zh_CN") ? Visibility.Hidden : Visibility.Visible;
        }
        // ------------------------------
        private void Button_Okay_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            // Move the window 
            // and 左鍵按著不放的地方都有反應
            if( e.LeftButton == MouseButtonState.Pressed ) {
                // DragMove throws unless the left mouse button is down, so the check guards it.
                DragMove();
            }
        }
        // ------------------------------
        private void Button_Question_Click(object sender, RoutedEventArgs e) {
            // Builds a multi-line request text from a fixed instruction, the device ID and
            // firmware version from Variable, and the option chosen by the Uid of the clicked
            // button.
            string msgtext = "Please copy and transfer the information while contacting Vallerix or the local distributor for activation key of the specific device ID.\r\n";
            msgtext += string.Format("Device ID: {0}\r\n", Variable.DeviceID);
            msgtext += string.Format("Firmware version: {0}\r\n", Variable.FWVersion);
            string optionstr = "";
            // The handler expects a Button as sender. A Uid other than Type1, Type2 or Type3
            // leaves optionstr empty.
            switch((sender as Button).Uid) {
                case "Type1":
                    optionstr += Variable.Type1_Label;
                    break;
                case "Type2":
                    optionstr += Variable.Type2_Label;
                    break;
                case "Type3":
                    optionstr += Variable.Type3_Label;
                    break;
            }
            // An empty result, from an unknown Uid or an empty label, falls back to the localized
            // "None".
            optionstr += optionstr == "" ? LocalizeHelper.GetLocalizedValue<string>("None") : "";
            msgtext += string.Format("Feature to be activated: {0}", optionstr);

            // CopyText is handed to the dialog as an Action<string>, so the text that gets copied
            // is whatever string the dialog passes to it.
            Window_InputBox window_InputBox = new Window_InputBox("", msgtext, "Copy", "Close", new Action<string>(CopyText));
            window_InputBox.ShowDialog();
        }
        private void CopyText(string str) {
            // Clipboard.SetText can throw while another process holds the clipboard, so the call
            // is tried once more and a second failure is swallowed.
            try {
                Clipboard.SetText(str, TextDataFormat.UnicodeText);
            }
            catch {
                try {
                    Clipboard.SetText(str, TextDataFormat.UnicodeText);
                }
                catch { }
            }
            // The confirmation toast is shown after both attempts, whether or not either one
            // succeeded.
            Window_Toast window_Toast = new Window_Toast("The information has been copy to clipboard.", 1500);
            window_Toast.Show();
        }
        // ------------------------------
        private void Button_Click_1(object sender, RoutedEventArgs e) {
            // Hands the support address to Process.Start.
            System.Diagnostics.Process.Start("https://www.vendor.example/support/software-professional-products/talletix-analyzer-support");
        }

        /// <summary>
        /// Async void handler: the awaited device calls resume on the UI thread, and any exception
        /// inside a case is swallowed by that case's empty catch, so a failed send shows no
        /// message. A device type not listed here does nothing.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e) {
            switch(ConnectionHelper.DeviceName) {
                case ConnectionHelper.DeviceEnum.TalleTixO3_II:
                    try {
                        string refkey = "";
                        string msgtext = LocalizeHelper.GetLocalizedValue<string>("Active_Text_Message");
                        Window_InputBox2 window_InputBox = new Window_InputBox2();
                        // Slot 1 is hidden, Confirm closes with the typed text, and Cancel also
                        // clears TextBox_Text, so when the returned text comes from that box the
                        // key is empty and the check below skips the device.
                        refkey = window_InputBox.ShowDialog(this, LocalizeHelper.GetLocalizedValue<string>("Activation"), msgtext, new Window_InputBox2.Button() {
                            Visibility = Visibility.Hidden
                        }, new Window_InputBox2.Button() {
                            Content = LocalizeHelper.GetLocalizedValue<string>("Confirm"),
                            Action = new Action(() => {
                                window_InputBox.DialogResult = true;
                            })
                        }, new Window_InputBox2.Button() {
                            Content = LocalizeHelper.GetLocalizedValue<string>("Cancel"),
                            Action = new Action(() => {
                                window_InputBox.DialogResult = true;
                                window_InputBox.TextBox_Text = "";
                            })
                        });

                        // A null, empty or whitespace-only key never reaches the device.
                        if( !string.IsNullOrWhiteSpace(refkey) ) {
                            // Only the CMD byte of the reply (Item2) is compared with NACK below.
                            var callbackDecrypt = await ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.devicDecrypt(refkey));
                            // A NACK reply is treated as a rejected key. Any other reply goes
                            // on to re-read the device information to see which options are now
                            // on.
                            if( callbackDecrypt.Item2.CMD == (byte)ZENRANIX.Enum.Command.NACK ) {
                                MessageBox.Show(this, LocalizeHelper.GetLocalizedValue<string>("Theactivationkeyisinvalid"));
                            }
                            else {
                                var callback = await ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.userInfoRead());
                                // When Item1 is false the read has failed, and the window keeps
                                // its earlier state with no message.
                                if( callback.Item1 ) {
                                    var userInfo = ( ZENRANIX.Class.UserInfo ) callback.Item2.Data;
                                    if( userInfo != null ) {
                                        // The firmware text is FMVersion followed by the date's
                                        // four-digit year, two-digit month and two-digit day, each
                                        // joined by a dot, so version 2.1 gives 2.1.yyyy.MM.dd
                                        // with the date's digits filled in.
                                        Variable.FWVersion = $"{userInfo.FMVersion}.{userInfo.FMDate.ToString("yyyy")}.{userInfo.FMDate.ToString("MM")}.{userInfo.FMDate.ToString("dd")}";
                                        //--------------------
                                        string messagestr = "";
                                        // ", " goes only between names: Afib alone gives "AFIB",
                                        // both flags give "AFIB, Central BP" (localized), and with
                                        // neither flag the message is formatted with an empty
                                        // name.
                                        if( userInfo.Afib )
                                            messagestr += (messagestr == "" ? "" : ", ") + LocalizeHelper.GetLocalizedValue<string>("AFIB");
                                        if( userInfo.CBP )
                                            messagestr += (messagestr == "" ? "" : ", ") + LocalizeHelper.GetLocalizedValue<string>("Central_BP");
                                        MessageBox.Show(this, string.Format(LocalizeHelper.GetLocalizedValue<string>("The0optionhasbeenactivated"), messagestr));
                                        //--------------------
                                        Variable.Type1_Button_IsEnable = !userInfo.Afib;
                                        Variable.Type2_Button_IsEnable = !userInfo.CBP;
                                        Variable.Type3_Button_IsEnable = false;
                                        ConnectionHelper.AFIB = userInfo.Afib;
                                        ConnectionHelper.CBP = userInfo.CBP;
                                        ConnectionHelper.PWV = false;
                                        // Raises a change notice for "Options" so that bindings on
                                        // it re-read the updated state.
                                        Variable.OnPropertyChanged("Options");
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    break;
                // Same flow as the case above, using the Office connection and its own command and
                // NACK definitions; Afib and CBP map to Type1 and Type2 in the same way.
                case ConnectionHelper.DeviceEnum.Office_II:
                    try {
                        string refkey = "";
                        string msgtext = LocalizeHelper.GetLocalizedValue<string>("Active_Text_Message");
                        Window_InputBox2 window_InputBox = new Window_InputBox2();
                        refkey = window_InputBox.ShowDialog(this, LocalizeHelper.GetLocalizedValue<string>("Activation"), msgtext, new Window_InputBox2.Button() {
                            Visibility = Visibility.Hidden
                        }, new Window_InputBox2.Button() {
                            Content = LocalizeHelper.GetLocalizedValue<string>("Confirm"),
                            Action = new Action(() => {
                                window_InputBox.DialogResult = true;
                            })
                        }, new Window_InputBox2.Button() {
                            Content = LocalizeHelper.GetLocalizedValue<string>("Cancel"),
                            Action = new Action(() => {
                                window_InputBox.DialogResult = true;
                                window_InputBox.TextBox_Text = "";
                            })
                        });

                        if( !string.IsNullOrWhiteSpace(refkey) ) {
                            var callbackDecrypt = await ConnectionHelper.Office.SendMessageAsync(WBP_Office.SendMessage.ToCommand.devicDecrypt(refkey));
                            // Same protocol as the O3 case: a NACK reply rejects the key.
                            if( callbackDecrypt.Item2.CMD == (byte)WBP_Office.Enum.Command.NACK ) {
                                MessageBox.Show(this, LocalizeHelper.GetLocalizedValue<string>("Theactivationkeyisinvalid"));
                            }
                            else {
                                var callback = await ConnectionHelper.Office.SendMessageAsync(WBP_Office.SendMessage.ToCommand.userInfoRead());
                                if( callback.Item1 ) {
                                    var userInfo = ( WBP_Office.Class.UserInfo ) callback.Item2.Data;
                                    if( userInfo != null ) {
                                        Variable.FWVersion = $"{userInfo.FMVersion}.{userInfo.FMDate.ToString("yyyy")}.{userInfo.FMDate.ToString("MM")}.{userInfo.FMDate.ToString("dd")}";
                                        //--------------------
                                        string messagestr = "";
                                        if( userInfo.Afib )
                                            messagestr += (messagestr == "" ? "" : ", ") + LocalizeHelper.GetLocalizedValue<string>("AFIB");
                                        if( userInfo.CBP )
                                            messagestr += (messagestr == "" ? "" : ", ") + LocalizeHelper.GetLocalizedValue<string>("Central_BP");
                                        MessageBox.Show(this, string.Format(LocalizeHelper.GetLocalizedValue<string>("The0optionhasbeenactivated"), messagestr));
                                        //--------------------
                                        Variable.Type1_Button_IsEnable = !userInfo.Afib;
                                        Variable.Type2_Button_IsEnable = !userInfo.CBP;
                                        Variable.Type3_Button_IsEnable = false;
                                        ConnectionHelper.AFIB = userInfo.Afib;
                                        ConnectionHelper.CBP = userInfo.CBP;
                                        ConnectionHelper.PWV = false;
                                        Variable.OnPropertyChanged("Options");
                                    }
                                }
                            }
                        }
                    }
                    catch {
                    }
                    break;
                // This case reads four flags instead of two, and names them with GetStr.Basic
                // strings instead of LocalizeHelper keys.
                case ConnectionHelper.DeviceEnum.TalleTixOffice_Vasculr:
                    try {
                        string refkey = "";
                        string msgtext = LocalizeHelper.GetLocalizedValue<string>("Active_Text_Message");
                        Window_InputBox2 window_InputBox = new Window_InputBox2();
                        refkey = window_InputBox.ShowDialog(this, LocalizeHelper.GetLocalizedValue<string>("Activation"), msgtext, new Window_InputBox2.Button() {
                            Visibility = Visibility.Hidden
                        }, new Window_InputBox2.Button() {
                            Content = LocalizeHelper.GetLocalizedValue<string>("Confirm"),
                            Action = new Action(() => {
                                window_InputBox.DialogResult = true;
                            })
                        }, new Window_InputBox2.Button() {
                            Content = LocalizeHelper.GetLocalizedValue<string>("Cancel"),
                            Action = new Action(() => {
                                window_InputBox.DialogResult = true;
                                window_InputBox.TextBox_Text = "";
                            })
                        });

                        if( !string.IsNullOrWhiteSpace(refkey) ) {

                            var callbackDecrypt = await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.devicDecrypt(refkey));
                            if( callbackDecrypt.Item2.CMD == (byte)WBP_Office_Vascular.Enum.Enum_Command.NACK ) {
                                MessageBox.Show(this, LocalizeHelper.GetLocalizedValue<string>("Theactivationkeyisinvalid"));
                            }
                            else {
                                var callback = await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.userInfoRead());
                                if( callback.Item1 ) {

                                    var userInfo = ( WBP_Office_Vascular.Class.UserInfo ) callback.Item2.Data;
                                    if( userInfo != null ) {
                                        Variable.FWVersion = $"{userInfo.FMVersion}.{userInfo.FMDate.ToString("yyyy")}.{userInfo.FMDate.ToString("MM")}.{userInfo.FMDate.ToString("dd")}";
                                        //--------------------
                                        string messagestr = "";
                                        // Joined in the order Afib, ABI, PWV, CBP, for example ABI
                                        // and CBP on give "ABI, Central BP" with the names taken
                                        // from GetStr.Basic.
                                        if( userInfo.Afib )
                                            messagestr += (messagestr == "" ? "" : ", ") + GetStr.Basic.AFIB;
                                        if( userInfo.ABI )
                                            messagestr += (messagestr == "" ? "" : ", ") + GetStr.Basic.ABI;
                                        if( userInfo.PWV )
                                            messagestr += (messagestr == "" ? "" : ", ") + GetStr.Basic.PWV;
                                        if( userInfo.CBP )
                                            messagestr += (messagestr == "" ? "" : ", ") + GetStr.Basic.Central_BP;
                                        MessageBox.Show(this, string.Format(LocalizeHelper.GetLocalizedValue<string>("The0optionhasbeenactivated"), messagestr));
                                        //--------------------
                                        Variable.Type1_Button_IsEnable = !userInfo.ABI;
                                        Variable.Type2_Button_IsEnable = !userInfo.CBP || !userInfo.PWV;
                                        Variable.Type3_Button_IsEnable = false;
                                        ConnectionHelper.AFIB = userInfo.Afib;
                                        ConnectionHelper.CBP = userInfo.CBP;
                                        ConnectionHelper.PWV = userInfo.PWV;
                                        // ABI is written only in this case; the other two cases
                                        // leave ConnectionHelper.ABI as it was.
                                        ConnectionHelper.ABI = userInfo.ABI;
                                        Variable.OnPropertyChanged("Options");
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    break;
            }
        }
    }
}
