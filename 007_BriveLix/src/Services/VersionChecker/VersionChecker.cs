/*
 * Checks for a newer application release and offers it to the user. ChecktVersionAsync downloads
 * an XML manifest, converts it to JSON with Json.NET and deserializes it into a VersionMessage.
 * CheckVersionAndShowDialog compares that version with the entry assembly's version, then opens
 * Window_VersionChecker on the UI thread. Network errors, failed responses and malformed XML end
 * the check silently.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace BriveLix.Services.VersionChecker
{
    public class VersionChecker
    {
        /// <summary>
        /// Manifest source used only when the Test.UpdateChecker setting is on; the other constant
        /// is the normal source.
        /// </summary>
        private const string github_Test = "https://versiontest.example/TalleTix-Analyzer-Version-Test-List/main/AutoCheck.xml";
        private const string s3 = "https://s3-eu-west-1.amazonaws.com/vallerix-pmp-wbp/AutoCheck.xml";

        public static async void ChecktVersionAsync()
        {
            // Settings are reloaded first, so a changed Test.UpdateChecker flag or skipped version
            // is seen.
            App.SettingsReload();
            if (App.Settings.Test.UpdateChecker)
            {
                string xmlttest = await DownloadStringAsync(github_Test);
                if (xmlttest != null)
                {
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.LoadXml(xmlttest);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string jsonText = Newtonsoft.Json.JsonConvert.SerializeXmlNode(doc);
                    CheckVersionAndShowDialog(Jsons<VersionMessage>.FromJson(jsonText));
                }
                // With the test flag on, the check ends here whatever the outcome, and the normal
                // source is never queried.
                return;
            }
            string xml = await DownloadStringAsync(s3);
            if (xml != null)
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(xml);
                }
                catch (Exception)
                {
                    return;
                }
                // SerializeXmlNode turns the root element into the top-level JSON property. A root
                // element named item, with child elements such as version and url, therefore fills
                // VersionMessage.Item.
                string jsonText = Newtonsoft.Json.JsonConvert.SerializeXmlNode(doc);
                CheckVersionAndShowDialog(Jsons<VersionMessage>.FromJson(jsonText));

            }
        }
        public static void CheckVersionAndShowDialog(VersionMessage versionMessage)
        {
            System.Version NewstVersion;
            // A missing item, or a version string that System.Version cannot parse, ends the check
            // without a dialog.
            if (versionMessage?.Item == null || !System.Version.TryParse(versionMessage.Item.Version, out NewstVersion))
                return;
            System.Version NowVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            int compareResult = NowVersion.CompareTo(NewstVersion);
            // The dialog appears only when the running version is older and no stored skipped
            // version is at least as new. Running 1.2, with latest 1.3 and skipped 1.3, shows
            // nothing, while a skipped 1.2 still shows the dialog. Dispatcher.Invoke runs the
            // window on the UI thread and waits until the modal dialog closes.
            if (compareResult < 0) // 此版本較舊
            {
                //poping
                if (App.Settings.SkipedVersion == "" || new System.Version(App.Settings.SkipedVersion).CompareTo(NewstVersion) < 0)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Window_VersionChecker window = new Window_VersionChecker(versionMessage, NowVersion.ToString());
                        window.ShowDialog();
                    });
                }
            }
        }
        public static void CheckVersionAndShowDialog(VersionMessage_Json versionMessage)
        {
            // Unlike the XML overload, NewstVersion goes straight to the Version constructor,
            // which throws for a null or malformed string.
            System.Version NewstVersion = new System.Version(versionMessage.NewstVersion);
            System.Version NowVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            int compareResult = NowVersion.CompareTo(NewstVersion);
            if (compareResult < 0) // 此版本較舊
            {
                //poping
                if (App.Settings.SkipedVersion == "" || new System.Version(App.Settings.SkipedVersion).CompareTo(NewstVersion) < 0)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Window_VersionChecker window = new Window_VersionChecker(versionMessage, NowVersion.ToString());
                        window.ShowDialog();
                    });
                }
            }
        }
        private static async Task<string> DownloadStringAsync(string uri)
        {
            var handler = new HttpClientHandler();
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            HttpClient client = new HttpClient(handler);
            // A blank address, a non-success status code or any exception yields null, which
            // callers treat as no update information.
            if (string.IsNullOrWhiteSpace(uri))
                return null;
            try
            {
                using (client)
                {
                    HttpResponseMessage response = await client.GetAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {
                        HttpContent responseContent = response.Content;
                        return responseContent.ReadAsStringAsync().Result;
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
