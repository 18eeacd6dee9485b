using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using BriveLix.Windows;

namespace BriveLix.VersionChecker
{
    public class VersionChecker
    {
        private const string github = "https://versions.example/VerList/BriveLix.json";
        private const string github_Test = "https://versions.example/VerList/BriveLix_Test.json";
        private const string s3 = "https://storage.example/updates/AutoCheck.xml";
        /// <summary>
        /// Reloads settings, downloads a version list and hands it to CheckVersionAndShowDialog. In
        /// test mode only the test JSON list is tried. Otherwise the main JSON list is tried first,
        /// and the XML feed only when that download gives null. A failed download ends the check
        /// quietly, because DownloadStringAsync returns null instead of throwing.
        /// </summary>
        public static async void ChecktVersionAsync()
        {
            App.SettingsReload();
            if (App.Settings.Test.UpdateChecker)
            {
                var versionFile = await DownloadStringAsync(github_Test);
                if (versionFile != null)
                {
                    //for test
                    var versionMessages_Json = Jsons<VersionMessage_Json>.FromJson(versionFile);
                    CheckVersionAndShowDialog(versionMessages_Json);
                }
            }
            else
            {
                var versionFile = await DownloadStringAsync(github);
                if (versionFile != null)
                {
                    var versionMessages_Json = Jsons<VersionMessage_Json>.FromJson(versionFile);
                    CheckVersionAndShowDialog(versionMessages_Json);
                }
                else
                {
                    var s3File = await DownloadStringAsync(s3);
                    if (s3File != null)
                    {
                        var s3File_xm = new XmlDocument();
                        s3File_xm.LoadXml(s3File);

                        // SerializeXmlNode makes the XML root element the top JSON key. So the
                        // feed's root must be named item for VersionMessage.Item to be filled.
                        var versionMessages = Jsons<VersionMessage>.FromJson(JsonConvert.SerializeXmlNode(s3File_xm));
                        CheckVersionAndShowDialog(versionMessages);
                    }
                }
            }
        }
        public static void CheckVersionAndShowDialog(VersionMessage versionMessage)
        {
            Version version_Newest = new Version(versionMessage.Item.Version);
            Version version_App = Assembly.GetEntryAssembly().GetName().Version;
            if (version_App.CompareTo(version_Newest) < 0)
            {
                //if skipedVersion=="" or skipedVersion<version_Newest, show window
                if (App.Settings.SkipedVersion == "" || new Version(App.Settings.SkipedVersion).CompareTo(version_Newest) < 0)
                {
                    // Invoke creates the window on the UI thread, as WPF requires, and blocks
                    // until the modal dialog closes.
                    Application.Current.Dispatcher.Invoke(() => {
                        var wVC = new Window_VersionChecker(versionMessage, version_App.ToString());
                        wVC.ShowDialog();
                    });

                }
            }
        }
        /// <summary>
        /// Same rule as the overload above, but it reads NewstVersion from the JSON list.
        /// </summary>
        public static void CheckVersionAndShowDialog(VersionMessage_Json versionMessage)
        {
            Version version_Newest = new Version(versionMessage.NewstVersion);
            Version version_App = Assembly.GetEntryAssembly().GetName().Version;
            if (version_App.CompareTo(version_Newest) < 0)
            {
                //if skipedVersion=="" or skipedVersion<version_Newest, show window
                if (App.Settings.SkipedVersion == "" || new Version(App.Settings.SkipedVersion).CompareTo(version_Newest) < 0)
                {
                    Application.Current.Dispatcher.Invoke(() => {
                        var wVC = new Window_VersionChecker(versionMessage, version_App.ToString());
                        wVC.ShowDialog();
                    });

                }
            }
        }
        /// <summary>
        /// Returns null for a blank uri, a non-success status or any exception. Each call uses its
        /// own HttpClient, which is disposed afterwards.
        /// </summary>
        private static async Task<string> DownloadStringAsync(string uri)
        {
            if (String.IsNullOrWhiteSpace(uri))
            {
                return null;
            }

            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    var xml = await httpClient.GetAsync(uri);

                    if (xml.IsSuccessStatusCode)
                    {
                        // The body is read before the using block ends, while the client is still
                        // alive.
                        return xml.Content.ReadAsStringAsync().Result;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }
    }
}
