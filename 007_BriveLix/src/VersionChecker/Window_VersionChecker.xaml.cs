/*
 * Update prompt window. Either constructor fills the same fields from one of the two message
 * shapes. The window is its own binding source, so VersionNow, VersionNewst and ChangeLog reach
 * the XAML through PropertyChanged. Download opens the link, shows a toast and closes. Learn more
 * opens the changelog page. Skip saves the newest version so the checker stays quiet until a newer
 * release. Remind me later just closes. Pressing the left mouse button anywhere drags the window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using BriveLix.Windows;

namespace BriveLix.VersionChecker
{
    /// <summary>
    /// Window_VersionChecker.xaml 的交互逻辑
    /// </summary>
    public partial class Window_VersionChecker : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These two links are used only by the click handlers and are not bound, so they raise no
        /// change notice.
        /// </summary>
        private string DownloadLink = "";
        private string MoreChangelogURL = "";
        private string versionNow;
        private string versionNewst;
        private string changeLog;

        public Window_VersionChecker(VersionMessage versionMessage, string VersionNow)
        {
            this.InitializeComponent();
            // Set before the properties so bindings resolve against this window's own properties.
            DataContext = this;
            ChangeLog = versionMessage.Item.Changelog;
            VersionNewst = versionMessage.Item.Version;
            this.VersionNow = VersionNow;
            DownloadLink = versionMessage.Item.Url;
            MoreChangelogURL = versionMessage.Item.MoreChangelogRul;
            // With no changelog URL, the learn-more label is hidden instead of leading nowhere.
            if (string.IsNullOrWhiteSpace(MoreChangelogURL))
                Label_LearnMore.Visibility = Visibility.Collapsed;
        }

        public Window_VersionChecker(VersionMessage_Json versionMessage, string VersionNow)
        {
            this.InitializeComponent();
            DataContext = this;
            ChangeLog = versionMessage.Changelog;
            VersionNewst = versionMessage.NewstVersion;
            this.VersionNow = VersionNow;
            DownloadLink = versionMessage.DownloadLink;
            MoreChangelogURL = versionMessage.MoreChangelogRul;
            if (string.IsNullOrWhiteSpace(MoreChangelogURL))
                Label_LearnMore.Visibility = Visibility.Collapsed;
        }

        private void Button_Download_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank link returns before the toast and Close, so the window stays open.
                if (string.IsNullOrWhiteSpace(DownloadLink))
                    return;
                // Any failure to start the link is swallowed, and the toast still shows and the
                // window still closes.
                System.Diagnostics.Process.Start(DownloadLink);
            }
            catch { }
            Window_Toast window_Toast = new Window_Toast(LocalizeHelper.GetLocalizedValue<string>("VersionChecker_Downloadisstart"), 1000);
            window_Toast.Show();
            Close();
        }

        private void Hyperlink_More_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(MoreChangelogURL))
                    return;
                System.Diagnostics.Process.Start(MoreChangelogURL);
            }
            catch { }

        }

        private void Button_SkipThisVersion_Click(object sender, RoutedEventArgs e)
        {
            // The raw newest-version string is stored. The checker later parses it with new
            // Version, so it must be a valid version string.
            App.Settings.SkipedVersion = VersionNewst;
            App.SettingsSave();
            Close();
        }

        private void Button_RemindMeLater_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove runs only while the left button is down, because WPF throws otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        public string VersionNow
        {
            get { return versionNow; }
            set
            {
                // Ordinal equality skips redundant change notices when the same text is set again.
                if (string.Equals(versionNow, value, System.StringComparison.Ordinal))
                    return;
                versionNow = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VersionNow)));
            }
        }

        public string VersionNewst
        {
            get { return versionNewst; }
            set
            {
                if (string.Equals(versionNewst, value, System.StringComparison.Ordinal))
                    return;
                versionNewst = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VersionNewst)));
            }
        }

        public string ChangeLog
        {
            get { return changeLog; }
            set
            {
                if (string.Equals(changeLog, value, System.StringComparison.Ordinal))
                    return;
                changeLog = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ChangeLog)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Does nothing when no binding has subscribed.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
