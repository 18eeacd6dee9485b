/*
 * Dialog offering a newer release. Either constructor copies the version strings, changelog and
 * links from a manifest and binds the window to itself through DataContext. The download and
 * learn-more actions open only absolute http or https links in the default handler. Skip stores
 * the offered version in settings, so later checks stay quiet until a newer one appears.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using BriveLix.Windows;

namespace BriveLix.Services.VersionChecker
{
    /// <summary>
    /// Window_VersionChecker.xaml 的互動邏輯
    /// </summary>
    public partial class Window_VersionChecker : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string VersionNow { get; set; } = string.Empty;
        public string VersionNewst { get; set; } = string.Empty;
        public string ChangeLog { get; set; } = string.Empty;
        private readonly string DownloadLink = "";
        private readonly string MoreChangelogURL = "";
        public Window_VersionChecker(VersionMessage versionMessage, string VersionNow)
        {
            InitializeComponent();
            ChangeLog = versionMessage.Item.Changelog;
            VersionNewst = versionMessage.Item.Version;
            this.VersionNow = VersionNow;
            this.DataContext = this;
            DownloadLink = versionMessage.Item.Url;
            MoreChangelogURL = versionMessage.Item.MoreChangelogRul;
            // With no learn-more address, the learn-more label is collapsed.
            if (string.IsNullOrWhiteSpace(MoreChangelogURL))
                Label_LearnMore.Visibility = Visibility.Collapsed;
        }
		public Window_VersionChecker(VersionMessage_Json versionMessage, string VersionNow)
		{
			InitializeComponent();
			ChangeLog = versionMessage.Changelog;
			VersionNewst = versionMessage.NewstVersion;
			this.VersionNow = VersionNow;
			this.DataContext = this;
			DownloadLink = versionMessage.DownloadLink;
			MoreChangelogURL = versionMessage.MoreChangelogRul;
			if (string.IsNullOrWhiteSpace(MoreChangelogURL))
				Label_LearnMore.Visibility = Visibility.Collapsed;
		}



		private void Button_Download_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank or non-web link returns from inside the try, so the toast and Close
                // below are skipped and the window stays open. After a launch, or when
                // Process.Start throws, the toast shows for 1000 ms and the window closes.
                if (string.IsNullOrWhiteSpace(DownloadLink))
                    return;
                if (!TryGetWebLink(DownloadLink, out Uri downloadUri))
                    return;
                Process.Start(downloadUri.AbsoluteUri);
            }
            catch
            {

            }
            Window_Toast window_Toast = new Window_Toast(LocalizeHelper.GetLocalizedValue<string>("VersionChecker_Downloadisstart"), time_ms:1000);
            window_Toast.Show();
            this.Close();
            
        }

		private void Hyperlink_More_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(MoreChangelogURL))
					return;
				if (!TryGetWebLink(MoreChangelogURL, out Uri moreUri))
					return;
				Process.Start(moreUri.AbsoluteUri);
			}
			catch{}
        }

		private static bool TryGetWebLink(string link, out Uri uri)
		{
			// The link is trimmed and must be absolute with the http or https scheme, so a file
			// path or a scheme-less host name is refused.
			return Uri.TryCreate(link.Trim(), UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		private void Button_SkipThisVersion_Click(object sender, RoutedEventArgs e)
		{
			// CheckVersionAndShowDialog later compares this value with the newest version and
			// stays quiet unless the newest is greater.
			App.Settings.SkipedVersion = VersionNewst;
			App.SettingsSave();
            this.Close();
        }
		

		private void Button_RemindMeLater_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is stored, so the next check offers the same version again.
			this.Close();	
		}
		
		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
		}
		
    }
}
