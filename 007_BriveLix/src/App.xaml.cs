/*
 * Runs the desktop application: startup enforces a single running instance, loads JSON settings
 * from a fixed folder on the system drive's root, and opens the main window. Language switching
 * merges English strings with the chosen language's embedded CSV resource and rebuilds the
 * localized device code notes. The nested DataBase class opens an encrypted SQLite file through
 * the SQLite3MC provider and migrates it step by step through schema versions 1 to 6. Settings is
 * shared state: it is replaced by SettingsReload and written back by SettingsSave, which
 * LoadLanguage calls after storing the chosen language.
 */
using Flier.Toolbox.Text;
using SevenZip;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using BriveLix.Lang;
using BriveLix.Models.DataBase;
using BriveLix.Services;
using BriveLix.Windows;
using TC = System.StringComparer;

namespace BriveLix
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Win32 ShowWindow command that restores a minimized or maximized window to its normal
        /// size and position.
        /// </summary>
        private const int SW_RESTORE = 9;
        private static readonly string configpath = Path.Combine(BasePath, "Config.json");// 讀取軟體設定檔路徑
        /// <summary>
        /// CustomizePath builds the same folder as BasePath, so this resolves to the same file as
        /// configpath.
        /// </summary>
        private static readonly string customizeconfigpath = Path.Combine(CustomizePath, "Config.json");// 讀取軟體設定檔路徑
        public static JsonSettings Settings { get; set; } = new JsonSettings(); //減少程式開啟是Exception訊息

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        /// <summary>
        /// Maps device event and error codes such as "ER 1" or "HI" to display text; keys ignore
        /// case, so "er 1" finds the "ER 1" entry.
        /// </summary>
        public static Dictionary<string, string> CodeNote { get; set; } = new Dictionary<string, string>(TC.OrdinalIgnoreCase);
        public static string BasePath
        {
            get
            {
                // Folder sits on the root of the system drive, under Vallerix and the assembly
                // name. A failure to create it is ignored, and the path is still returned.
                string BasePath = Path.Combine(Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "Vallerix"), Assembly.GetExecutingAssembly().GetName().Name);
                try { if (!Directory.Exists(BasePath)) { Directory.CreateDirectory(BasePath); } }
                catch { }
                return BasePath;
            }
        }
        /// <summary>
        /// Builds exactly the same folder as BasePath, creating it when missing and ignoring any
        /// failure to do so.
        /// </summary>
        public static string CustomizePath
        {
            get
            {
                string CustomizePath = Path.Combine(Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "Vallerix"), Assembly.GetExecutingAssembly().GetName().Name);
                try { if (!Directory.Exists(CustomizePath)) { Directory.CreateDirectory(CustomizePath); } }
                catch { }
                return CustomizePath;
            }
            // Assignments are discarded; the getter always recomputes the path.
            set { }
        }
        /// <summary>
        /// SettingsReload must run before the GPU check, because that check reads the loaded
        /// settings.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SettingsReload();
            if (Settings.General.DisableGPU) RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            this.ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
            // Another instance counts as running when any other process has the same process name.
            var process = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (process.Length > 1)
            {
                foreach (Process p in process)
                {
                    // The current process is skipped, so only the other instance's main window is
                    // restored and brought to the front.
                    if (p.Id != Process.GetCurrentProcess().Id)
                    {
                        ShowWindow(p.MainWindowHandle, SW_RESTORE);
                        SetForegroundWindow(p.MainWindowHandle);
                    }
                }
                // Exit code 1 ends this second instance before any window or native library is set
                // up.
                Shutdown(1);
            }
            else
            {
                // The 7z.dll path is relative, inside an x64 or x86 subfolder chosen by
                // PrivateFunction.Is64Bit; it must be set before any archive is opened.
                SevenZipBase.SetLibraryPath(Path.Combine(PrivateFunction.Is64Bit ? "x64" : "x86", "7z.dll"));
                MainWindow window = new MainWindow();
                MainWindow = window;
                window.Show();
            }
        }
        /// <summary>
        /// Replaces Settings with the file's content; a missing file or a null parse result both
        /// yield a fresh default JsonSettings.
        /// </summary>
        public static void SettingsReload()
        {
            if (File.Exists(configpath))
            {
                // FileShare.ReadWrite lets the read succeed while another handle still has the
                // file open for writing.
                using (FileStream fs = new FileStream(configpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    Settings = JsonSettings.FromJson(sr.ReadToEnd());
                    if (Settings == null) Settings = new JsonSettings();
                }
            }
            else
            {
                Settings = new JsonSettings();
            }
        }
        /// <summary>
        /// Tries up to three times: a write or flush failure waits 200 ms and retries, and a
        /// success leaves the loop at once.
        /// </summary>
        public static void SettingsSave()
        {
            for (int i = 0; i < 3; i++)
            {
                using (StreamWriter sw = new StreamWriter(configpath, false, Encoding.UTF8))
                {
                    // The StreamWriter was opened with append false, so each attempt truncates the
                    // file and writes the full JSON again.
                    try { sw.Write(Serialize.ToJson(Settings)); sw.Flush(); break; }
                    catch { SpinWait.SpinUntil(() => false, 200); }
                }
            }
        }
        /// <summary>
        /// Same retry loop as SettingsSave, but it targets customizeconfigpath.
        /// </summary>
        public static void SettingsPathSave()
        {
            for (int i = 0; i < 3; i++)
            {
                using (StreamWriter sw = new StreamWriter(customizeconfigpath, false, Encoding.UTF8))
                {
                    try { sw.Write(Serialize.ToJson(Settings)); sw.Flush(); break; }
                    catch { SpinWait.SpinUntil(() => false, 200); }
                }
            }
        }
        /// <summary>
        /// Member names become culture names by replacing the underscore with a hyphen, e.g. zh_TW
        /// gives "zh-TW" and ko_KR gives "ko-KR".
        /// </summary>
        public enum Lang
        {
            en_US,
            ru,
            zh_TW,
            fr,
            da,
            nl,
            es,
            zh_CN,
            it,
            pl,
            pt,
            ko_KR
        }
        public static FastReplace FR { get; set; }
        /// <summary>
        /// A writable copy of the user's default locale with a rewritten short date pattern, kept
        /// apart from the UI language set in LoadLanguage.
        /// </summary>
        public static CultureInfo CultureInfo_Current { get; private set; }
        /// <summary>
        /// Merged key to text table that both language methods fill; it is cleared on every
        /// language change.
        /// </summary>
        static readonly Dictionary<string, string> _dictionary = new Dictionary<string, string>();

        /// <summary>
        /// Sets the UI culture, rebuilds the translation table and code notes, then stores the
        /// language name in the settings and saves them.
        /// </summary>
        public static void LoadLanguage(Lang lang)
        {
            string UILangName = lang.ToString().Replace("_", "-");
            // Clone is needed because GetCultureInfo returns a read-only instance, and assigning
            // ShortDatePattern to it would throw.
            CultureInfo_Current = (CultureInfo)CultureInfo.GetCultureInfo((int)PrivateFunction.GetUserDefaultLCID()).Clone();
            // Forces dot separators and two-digit month and day: "M/d/yyyy" becomes "M.d.yyyy",
            // then "MM.d.yyyy", then "MM.dd.yyyy"; an input of "MM/dd/yyyy" passes through
            // "MMMM.dd.yyyy" and ends as "MM.dd.yyyy" too.
            CultureInfo_Current.DateTimeFormat.ShortDatePattern =
                CultureInfo_Current.DateTimeFormat.ShortDatePattern.Replace(CultureInfo_Current.DateTimeFormat.DateSeparator, ".")
                .Replace("M", "MM").Replace("MMMM", "MM").Replace("MMM", "MM")
                .Replace("d", "dd").Replace("dddd", "dd").Replace("ddd", "dd");
            var newCulture = CultureInfo.GetCultureInfo(UILangName);
            // Makes the Culture assignment below apply to the current thread as well.
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = newCulture;
            _dictionary.Clear();
            // English is loaded first and the chosen language is loaded over it, so any key the
            // chosen language lacks keeps its English text.
            if (lang != Lang.en_US) LoadFastReplaceDictionary(Lang.en_US);
            LoadFastReplaceDictionary(lang);
            // FR is rebuilt from the merged table, so it always matches the most recently loaded
            // language.
            FR = new FastReplace(_dictionary);
            // Must run after the culture change, because the note texts are read from
            // LocalizeHelper in the current culture.
            ReloadDictionary_CodeAndNote();

            Settings.General.Lang = lang.ToString();
            SettingsSave();
        }
        /// <summary>
        /// Reads one embedded CSV into _dictionary, adding new keys and overwriting existing ones,
        /// so later lines and later languages win.
        /// </summary>
        static void LoadFastReplaceDictionary(Lang lang)
        {
            string UILangName = lang.ToString().Replace("_", "-");
            Assembly asm = Assembly.GetEntryAssembly();
            // Builds "<entry assembly name with spaces as underscores>.Lang.Localize.csv" for
            // English, or for example "...Lang.Localize_fr.csv" for fr.
            string resource = string.Format("{0}{1}{2}", (asm.GetName().Name.Replace(" ", "_") + ".Lang.Localize"), (lang == Lang.en_US ? "" : "_" + UILangName), ".csv");
            using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream(resource), Encoding.UTF8))
            {
                string str = sr.ReadLine();
                // Splits at the first comma only: "Open,Ouvrir, now" gives key "Open" and value
                // "Ouvrir, now"; a line with no comma fails to match and is skipped.
                Regex reg = new Regex("(.*?),(.*)");
                while (str != null)
                {
                    // Blank lines and lines starting with ";" are ignored.
                    if (!string.IsNullOrWhiteSpace(str) && !str.StartsWith(";"))
                    {
                        Match reg_result = reg.Match(str);
                        if (reg_result.Success)
                        {
                            // An entry whose text equals its key is skipped, so it never replaces
                            // an English value already loaded for that key.
                            if (reg_result.Groups[1].ToString() != reg_result.Groups[2].ToString())
                            {
                                if (!_dictionary.ContainsKey(reg_result.Groups[1].ToString())) _dictionary.Add(reg_result.Groups[1].ToString(), reg_result.Groups[2].ToString());
                                else _dictionary[reg_result.Groups[1].ToString()] = reg_result.Groups[2].ToString();
                            }
                        }
                    }
                    str = sr.ReadLine();
                }
            }
        }
        /// <summary>
        /// Rebuilds CodeNote from the current localization: numeric event codes, "ER" error codes,
        /// LO/HI limits and E-codes.
        /// </summary>
        public static void ReloadDictionary_CodeAndNote()
        {
            // Clearing first is required because Dictionary.Add throws on a duplicate key.
            CodeNote.Clear();
            CodeNote.Add("1", LocalizeHelper.GetLocalizedValue<string>("Pillrecord"));
            CodeNote.Add("2", LocalizeHelper.GetLocalizedValue<string>("devicepoweron"));
            CodeNote.Add("3", LocalizeHelper.GetLocalizedValue<string>("devicepoweroff"));
            CodeNote.Add("4", LocalizeHelper.GetLocalizedValue<string>("Lowbattery"));
            CodeNote.Add("5", LocalizeHelper.GetLocalizedValue<string>("Emptybattery"));
            // Codes "6" and "ER A" use fixed English text rather than a localized resource.
            CodeNote.Add("6", "Re-try measurement");//未知
            CodeNote.Add("7", LocalizeHelper.GetLocalizedValue<string>("Ameasurementterminatedmanually"));
            CodeNote.Add("8", LocalizeHelper.GetLocalizedValue<string>("Ameasurementmanuallyinitiated"));

            CodeNote.Add("ER 1", LocalizeHelper.GetLocalizedValue<string>("Signaltooweak"));
            CodeNote.Add("ER 2", LocalizeHelper.GetLocalizedValue<string>("Errorsignal"));
            CodeNote.Add("ER 3", LocalizeHelper.GetLocalizedValue<string>("Nopressureinthecuff"));
            CodeNote.Add("ER 5", LocalizeHelper.GetLocalizedValue<string>("Abnormalresult"));
            CodeNote.Add("ER 70", LocalizeHelper.GetLocalizedValue<string>("Reachofmaximum30minofmeasurments"));
            CodeNote.Add("ER 11", LocalizeHelper.GetLocalizedValue<string>("Signaltooweakduringcentralbloodpressuremeasurement"));
            CodeNote.Add("ER 12", LocalizeHelper.GetLocalizedValue<string>("Errorsignalduringcentralbloodpressuremeasurement"));
            CodeNote.Add("ER 13", LocalizeHelper.GetLocalizedValue<string>("Cuffpressureerrorsduringcentralbloodpressuremeasurement"));
            CodeNote.Add("ER 15", LocalizeHelper.GetLocalizedValue<string>("Abnormalresultofcentralbloodpressurereading"));
            CodeNote.Add("ER F", LocalizeHelper.GetLocalizedValue<string>("Safetymeansactivatesduetofallintosinglefaultcondition"));
            CodeNote.Add("ER A", "Flash memory error");//未知

            CodeNote.Add("LO", LocalizeHelper.GetLocalizedValue<string>("Pulsetoolow"));
            CodeNote.Add("HI", LocalizeHelper.GetLocalizedValue<string>("Pulseorcuffpressuretoohigh"));

            CodeNote.Add("E21", LocalizeHelper.GetLocalizedValue<string>("ErrorCode_E21"));
            CodeNote.Add("E23", LocalizeHelper.GetLocalizedValue<string>("ErrorCode_E23"));
            CodeNote.Add("E25", LocalizeHelper.GetLocalizedValue<string>("ErrorCode_E25"));
            CodeNote.Add("N/A", LocalizeHelper.GetLocalizedValue<string>("ErrorCode_NA"));
        }
        /// <summary>
        /// Holds one shared SQLite connection and the path it was opened from; init must run before
        /// Backup, ReInit or DatabaseUpgrade.
        /// </summary>
        internal static class DataBase
        {
            /// <summary>
            /// Written into the Info row of a newly created file, and the last version
            /// DatabaseUpgrade moves a file to.
            /// </summary>
            public const int DataBaseVersion = 6;
            public static SQLiteConnection CN { get; private set; }
            private static string path { get; set; }
            /// <summary>
            /// Opens an existing file, or creates a new one with every table and an Info row
            /// already at DataBaseVersion.
            /// </summary>
            public static void init(string dbPath)
            {
                path = dbPath;
                // sqlite-net's static constructor sets the plain SQLite provider; it runs first,
                // so Batteries_V2.Init() below leaves SQLite3MC (the cipher) as the provider.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
                if (File.Exists(dbPath))
                {
                    SQLitePCL.Batteries_V2.Init();
                    try
                    {
                        // The first attempt opens without a key, queries the cipher version, and
                        // applies the key with ReKey.
                        CN = new SQLiteConnection(dbPath);
                        CN.ExecuteScalar<string>("select sqlite3mc_version()"); // 這一行可以防止建構完SQLite聯機卻沒讀到DB檔
                        CN.ReKey("<database-key>");
                    }
                    catch (SQLiteException e)
                    {
                        string strException = e.Message;
                        Console.WriteLine("SQLiteException :::" + strException);
                        // Fallback when any of those calls throws SQLiteException: the file is
                        // reopened through a connection string carrying the key, with date values
                        // stored as ticks.
                        SQLiteConnectionString sqlConnectionString = new SQLiteConnectionString(dbPath, true, "<database-key>");
                        CN = new SQLiteConnection(sqlConnectionString);
                        CN.ExecuteScalar<string>("select sqlite3mc_version()"); // 這一行可以防止建構完SQLite聯機卻沒讀到DB檔
                    }
                }
                else
                {
                    // A new file is created directly through the keyed connection string.
                    SQLitePCL.Batteries_V2.Init();
                    SQLiteConnectionString sqlConnectionString = new SQLiteConnectionString(dbPath, true, "<database-key>");
                    CN = new SQLiteConnection(sqlConnectionString);
                    CN.ExecuteScalar<string>("select sqlite3mc_version()"); // 這一行可以防止建構完SQLite聯機卻沒讀到DB檔
                    CN.CreateTable<BriveLix.Models.DataBase.Info>();
                    // Because the version is already current, a later DatabaseUpgrade skips every
                    // migration step, and the PVPWave table created below also skips the wave
                    // step.
                    CN.Insert(new BriveLix.Models.DataBase.Info() { Version = DataBaseVersion });
                    CN.CreateTable<BriveLix.Models.DataBase.Data>();
                    CN.CreateTable<BriveLix.Models.DataBase.DataPVPWave>();
                    CN.CreateTable<BriveLix.Models.DataBase.Info>();
                    CN.CreateTable<BriveLix.Models.DataBase.Patient>();
                    CN.CreateTable<BriveLix.Models.DataBase.Physician>();
                    CN.CreateTable<BriveLix.Models.DataBase.PVPWave>();
                }
            }
            /// <summary>
            /// The connection is closed and disposed before copying so the copy holds the complete
            /// file; ReInit then opens a new connection on the original path.
            /// </summary>
            public static void Backup()
            {
                CN.Close();
                CN.Dispose();
                int i = 1;
                // Picks the first free numbered name: with Data_backup1.db and Data_backup2.db
                // present, the copy becomes Data_backup3.db.
                string backupPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_backup" + i++.ToString() + ".db");
                while (File.Exists(backupPath)) { backupPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_backup" + i++.ToString() + ".db"); }
                File.Copy(path, backupPath);
                ReInit(); //重建SQLite
            }
            /// <summary>
            /// Repeats init's open sequence for an existing file without initializing the provider
            /// again.
            /// </summary>
            public static void ReInit()
            {
                // path is null until init has run.
                if (path == null) throw new NullReferenceException("path");
                try
                {
                    CN = new SQLiteConnection(path);
                    CN.ExecuteScalar<string>("select sqlite3mc_version()"); // 這一行可以防止建構完SQLite聯機卻沒讀到DB檔
                    CN.ReKey("<database-key>");
                }
                catch (SQLiteException e)
                {
                    Console.WriteLine("SQLiteException :::" + e.Message);
                    SQLiteConnectionString sqlConnectionString = new SQLiteConnectionString(path, true, "<database-key>");
                    CN = new SQLiteConnection(sqlConnectionString);
                    CN.ExecuteScalar<string>("select sqlite3mc_version()"); // 這一行可以防止建構完SQLite聯機卻沒讀到DB檔
                }
            }
            /// <summary>
            /// Each step checks the stored version and raises it, so a version 1 file passes
            /// through every step to version 6 in a single call.
            /// </summary>
            public static void DatabaseUpgrade()
            {
                // Runs on every call: Spare3 values containing "Start1" move to Spare20, and
                // Spare3 is cleared.
                CN.Execute("update Data set Spare20 = Spare3 , Spare3 = NULL where Spare3 like '%Start1%';");
                // An empty table info result means the Info table does not exist yet, so the BPM
                // repair below runs only once.
                if (CN.GetTableInfo("Info").Count == 0) //新增資訊資料表
                {
                    CN.CreateTable<BriveLix.Models.DataBase.Info>();
                    CN.Insert(new BriveLix.Models.DataBase.Info());
                    // Records that have BPM are grouped by identical UpdateTime.
                    List<IGrouping<int, Data>> groups = CN.Table<Data>().Where(x => x.BPM != null).GroupBy(x => x.UpdateTime).ToList();
                    foreach (IGrouping<int, Data> group in groups)
                    {
                        // Example: a group holding "3,abc.7z" and "2" takes abc.7z from its first
                        // record, so the second becomes "2,abc.7z".
                        if (!group.First().BPM.Contains(","))
                        { if (group.Count() == 1) group.First().BPM = null; } //早期程式有些BPM沒有逗點，為了舊的失敗紀錄，只留下一筆
                        else
                        {
                            var SevenzipFileName = group.First().BPM.Split(',')[1];
                            group.ToList().ForEach(x => { if (x.BPM.IndexOf(",") == -1) x.BPM = x.BPM + "," + SevenzipFileName; });
                        }    //早期程式有些相同時間的紀錄，BPM內檔名不相同，會造成圖表也上傳，都補上相同的檔名
                    }
                    // Every grouped record is written back in one transaction, changed or not.
                    CN.RunInTransaction(() => groups.ForEach(x => x.ToList().ForEach(y => CN.InsertOrReplace(y))));
                }
                Info info = CN.Table<Info>().First();
                // Version 1 step: removes duplicate readings recorded on the same local day, after
                // taking a backup.
                if (info.Version == 1)
                {
                    if (CN.Table<Data>().Count() > 0)
                    {
                        Backup(); //備份SQLite資料庫
                        List<long?> DeleteList = new List<long?>();
                        long ADay = (long)(TimeSpan.FromDays(1).TotalSeconds);
                        // Local midnight of the earliest UpdateTime, as Unix seconds; each window
                        // runs for 86400 seconds from there.
                        long Start = DateTimeOffset.FromUnixTimeSeconds(CN.Table<Data>().Min(x => x.UpdateTime)).ToLocalTime().Subtract(DateTimeOffset.FromUnixTimeSeconds(CN.Table<Data>().Min(x => x.UpdateTime)).ToLocalTime().TimeOfDay).ToUnixTimeSeconds(); //開始時間從最早的量測當日0時開始計算
                        long End = Start + ADay; //結束時間
                        Dictionary<(long Date, int SYS, int DIA, int HR), (long? ID, string BPM)> BPDictionary = new Dictionary<(long Date, int SYS, int DIA, int HR), (long? ID, string BPM)>();
                        CN.Table<Data>().OrderBy(x => x.UpdateTime).ToList().ForEach(x =>
                        {
                            // Records arrive in ascending UpdateTime, so leaving the window means
                            // moving forward to a new day and forgetting the previous day's
                            // readings.
                            if (x.UpdateTime < Start || x.UpdateTime >= (End))
                            {
                                BPDictionary.Clear();
                                // Advances by whole days: with Start 0 and UpdateTime 200000,
                                // 200000 / 86400 = 2, giving Start 172800 and End 259200.
                                Start = Start + ((x.UpdateTime - Start) / ADay * ADay);
                                End = Start + ADay;
                            }
                            // A duplicate is a record matching Date, SYS, DIA and HR within the
                            // same day window.
                            if (BPDictionary.ContainsKey((x.Date, x.SYS, x.DIA, x.HR)))
                            {
                                // If the kept record has no BPM, it is deleted and the newer one
                                // is kept; otherwise the newer one is deleted.
                                if (string.IsNullOrEmpty(BPDictionary[(x.Date, x.SYS, x.DIA, x.HR)].BPM))
                                {
                                    DeleteList.Add(BPDictionary[(x.Date, x.SYS, x.DIA, x.HR)].ID);
                                    BPDictionary[(x.Date, x.SYS, x.DIA, x.HR)] = (x.ID, x.BPM);
                                }
                                else DeleteList.Add(x.ID);
                            }
                            else BPDictionary[(x.Date, x.SYS, x.DIA, x.HR)] = (x.ID, x.BPM);
                        });
                        // All deletions run in one transaction before the version is set to 2.
                        CN.RunInTransaction(() => DeleteList.ForEach(x => CN.Delete<Data>(x)));
                    }
                    info.Version = 2;
                    CN.InsertOrReplace(info);
                    CN.Execute("vacuum;");
                }
                // Also runs at any version when the PVPWave table is missing; that case then sets
                // version 3, and the following steps carry the file on to 6.
                if (info.Version == 2 || CN.GetTableInfo("PVPWave").Count == 0) //收測波型資訊
                {
                    if (CN.Table<Data>().Count() > 0)
                    {
                        Window_Toast toast = new Window_Toast(BriveLix.Lang.GetStr.Global.UpgradeDataBaseMessage, -1);
                        toast.Show();
                        Backup(); //備份SQLite資料庫
                        CN.CreateTable<PVPWave>();
                        CN.CreateTable<DataPVPWave>();
                        // Empty strings in spare7 to spare20 become NULL.
                        CN.Execute("UPDATE Data SET spare7 = NULL WHERE spare7 = '';");
                        CN.Execute("UPDATE Data SET spare8 = NULL WHERE spare8 = '';");
                        CN.Execute("UPDATE Data SET spare9 = NULL WHERE spare9 = '';");
                        CN.Execute("UPDATE Data SET spare10 = NULL WHERE spare10 = '';");
                        CN.Execute("UPDATE Data SET spare11 = NULL WHERE spare11 = '';");
                        CN.Execute("UPDATE Data SET spare12 = NULL WHERE spare12 = '';");
                        CN.Execute("UPDATE Data SET spare13 = NULL WHERE spare13 = '';");
                        CN.Execute("UPDATE Data SET spare14 = NULL WHERE spare14 = '';");
                        CN.Execute("UPDATE Data SET spare15 = NULL WHERE spare15 = '';");
                        CN.Execute("UPDATE Data SET spare16 = NULL WHERE spare16 = '';");
                        CN.Execute("UPDATE Data SET spare17 = NULL WHERE spare17 = '';");
                        CN.Execute("UPDATE Data SET spare18 = NULL WHERE spare18 = '';");
                        CN.Execute("UPDATE Data SET spare19 = NULL WHERE spare19 = '';");
                        CN.Execute("UPDATE Data SET spare20 = NULL WHERE spare20 = '';");
                        // Records are loaded with their children so that
                        // InsertOrReplaceWithChildren below can save the new wave lists.
                        List<Data> datas = CN.GetAllWithChildren<Data>();
                        Dictionary<string, string> bpmUnziped = new Dictionary<string, string>();
                        HashSet<string> Loaded7zFile = new HashSet<string>();
                        object sevenziplock = new object();
                        CN.RunInTransaction(() =>
                        {
                            foreach (var d in datas)
                            {
                                // Only BPM values with a comma point to archived wave data; the
                                // part before the comma names the entry and the part after names
                                // the archive.
                                if (d.BPM?.IndexOf(',') >= 0)
                                {
                                    string[] split = d.BPM.Split(','); //等於1或2筆(正確=1)
                                    string FileName = split[1];
                                    // Example: BPM "12,rec.7z" reads BasePath\BPData\rec.7z and
                                    // looks up the key "rec.7z_12.txt".
                                    string path = Path.Combine(App.BasePath, Path.Combine("BPData", FileName));
                                    string key = FileName + "_" + split[0] + ".txt";
                                    // Each archive is opened at most once; all its entries are
                                    // cached on that single pass.
                                    if (!bpmUnziped.ContainsKey(key) && !Loaded7zFile.Contains(FileName))
                                    {
                                        if (File.Exists(path))
                                        {
                                            lock (sevenziplock)
                                            {
                                                using (SevenZipExtractor zip = new SevenZipExtractor(path))
                                                {
                                                    foreach (ArchiveFileInfo archive in zip.ArchiveFileData)
                                                    {
                                                        if (archive.IsDirectory) { }
                                                        else
                                                        {
                                                            using (MemoryStream stream = new MemoryStream())
                                                            using (StreamReader reader = new StreamReader(stream))
                                                            {
                                                                zip.ExtractFile(archive.FileName, stream);
                                                                stream.Position = 0;
                                                                // Each entry's text is GZip-decompressed and cached
                                                                // under the archive name, an underscore and the
                                                                // entry name.
                                                                bpmUnziped[FileName + "_" + archive.FileName] = TextCompressor.GZipDecompressString(reader.ReadToEnd());
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Marked as loaded even when the archive file is missing,
                                        // so later records naming it do not look for it again.
                                        Loaded7zFile.Add(FileName);
                                    }
                                    if (bpmUnziped.ContainsKey(key))
                                    {
                                        d.PVPWave = new List<PVPWave>();
                                        // Fields are separated by ";": field 0 selects the layout,
                                        // and fields 1 and 2 hold comma-separated numbers.
                                        string[] data = bpmUnziped[key].Split(';');
                                        int id = int.Parse(data[0]);
                                        // Layout 0 keeps only the field 2 wave; layouts 1, 2 and 3
                                        // add a field 1 wave at different resolutions plus the
                                        // field 2 wave; layout 5 adds only the field 1 wave; any
                                        // other value adds nothing.
                                        switch (id)
                                        {
                                            case 0: //上臂完整血壓波型 v1.0.1以下
                                                d.PVPWave.Add(new PVPWave(Models.Enums.BodyPart.LeftArm, WaveType.CalCBP, Models.Enums.WaveResolution.CalCBP, data[2].Split(',').Select(double.Parse).ToArray()));
                                                break;
                                            case 1: //上臂完整血壓波型 v1.0.1以上
                                                d.PVPWave.Add(new PVPWave(Models.Enums.BodyPart.LeftArm, WaveType.CBP, Models.Enums.WaveResolution.CBP_Low_resolution, data[1].Split(',').Select(double.Parse).ToArray()));
                                                d.PVPWave.Add(new PVPWave(Models.Enums.BodyPart.LeftArm, WaveType.CalCBP, Models.Enums.WaveResolution.CalCBP, data[2].Split(',').Select(double.Parse).ToArray()));
                                                break;
                                            case 2: //上臂完整血壓波型 v1.0.1以上
                                                d.PVPWave.Add(new PVPWave(Models.Enums.BodyPart.LeftArm, WaveType.CBP, Models.Enums.WaveResolution.CBP_Full_resolution, data[1].Split(',').Select(double.Parse).ToArray()));
                                                d.PVPWave.Add(new PVPWave(Models.Enums.BodyPart.LeftArm, WaveType.CalCBP, Models.Enums.WaveResolution.CalCBP, data[2].Split(',').Select(double.Parse).ToArray()));
                                                break;
                                            case 3: //上臂完整血壓波型 v1.0.1以上
                                                d.PVPWave.Add(new PVPWave(Models.Enums.BodyPart.LeftArm, WaveType.CBP, Models.Enums.WaveResolution.PWV_Full_resolution, data[1].Split(',').Select(double.Parse).ToArray()));
                                                d.PVPWave.Add(new PVPWave(Models.Enums.BodyPart.LeftArm, WaveType.CalCBP, Models.Enums.WaveResolution.CalCBP, data[2].Split(',').Select(double.Parse).ToArray()));
                                                break;
                                            case 5: //手腕完整血壓波型 v1.0.1以上
                                                // Layout 5 uses the record's own Part instead of
                                                // LeftArm.
                                                d.PVPWave.Add(new PVPWave(d.Part, WaveType.CBP, Models.Enums.WaveResolution.CBP_Mini_resolution, data[1].Split(',').Select(double.Parse).ToArray()));
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                // BPM and NOTE are cleared for every record, including those
                                // without archive data.
                                d.BPM = null;
                                d.NOTE = null;
                                CN.InsertOrReplaceWithChildren(d);
                            }
                        });
                        // The toast shown with the upgrade message stays open for the whole
                        // conversion and closes only after the transaction ends.
                        toast.Close();
                    }
                    // VACUUM after each step rebuilds the file without the space freed by the
                    // changes.
                    info.Version = 3;
                    CN.InsertOrReplace(info);
                    CN.Execute("vacuum;");
                }
                if (info.Version == 3) //Patient.Physician、Physician.ID 改為PrimaryKey
                {
                    // Whitespace is trimmed from Patient.Physician and Physician.ID, and the rows
                    // are written back with InsertOrReplace in one transaction per table.
                    List<Patient> patients = CN.Table<Patient>().ToList();
                    patients.ForEach(x =>
                    {
                        x.Physician = x.Physician.Trim();
                    });
                    CN.RunInTransaction(() => patients.ForEach(x => CN.InsertOrReplace(x)));
                    List<Physician> physicians = CN.Table<Physician>().ToList();
                    physicians.ForEach(x =>
                    {
                        x.ID = x.ID.Trim();
                    });
                    CN.RunInTransaction(() => physicians.ForEach(x => CN.InsertOrReplace(x)));
                    info.Version = 4;
                    CN.InsertOrReplace(info);
                    CN.Execute("vacuum;");
                }
                // Version 4 step repeats the same trimming as the version 3 step.
                if (info.Version == 4)
                {
                    List<Patient> patients = CN.Table<Patient>().ToList();
                    patients.ForEach(x =>
                    {
                        x.Physician = x.Physician.Trim();
                    });
                    CN.RunInTransaction(() => patients.ForEach(x => CN.InsertOrReplace(x)));
                    List<Physician> physicians = CN.Table<Physician>().ToList();
                    physicians.ForEach(x =>
                    {
                        x.ID = x.ID.Trim();
                    });
                    CN.RunInTransaction(() => physicians.ForEach(x => CN.InsertOrReplace(x)));
                    info.Version = 5;
                    CN.InsertOrReplace(info);
                    CN.Execute("vacuum;");
                }
                // Version 5 step changes no data; it only raises the stored version to
                // DataBaseVersion.
                if (info.Version == 5)
                {
                    info.Version = DataBaseVersion;
                    CN.InsertOrReplace(info);
                    CN.Execute("vacuum;");
                }
            }
        }
    }
}
