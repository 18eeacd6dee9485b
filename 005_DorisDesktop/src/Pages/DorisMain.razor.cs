/*
 * Provides the desktop app's main page for death-certificate datasets. It is built in code as a
 * Radzen menu, a status footer and a paged, filterable grid, and it wires menu actions to the
 * injected DbDeathCertificateProvider. Opening, importing, processing and exporting all follow the
 * same pattern: set a status on the provider or the Exporting flag, re-render so the busy footer
 * appears, run the long step while a repeating timer keeps re-rendering, then reload the grid and
 * alert the user. The grid is server-paged: LoadData filters, sorts and pages the provider's
 * queryable and caches the filtered row count. Resizes reported from JavaScript are debounced and
 * turned into a new grid page size.
 */
using CommunityToolkit.Maui.Storage;

using DorisConfig;
using DorisDesktop.Components;

using DorisLocalDb;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

using Radzen;
using Radzen.Blazor;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Timers;


using Timer = System.Timers.Timer;
using OCT.Base;

namespace DorisDesktop.Pages
{
    /// <summary>
    /// Routable page component for the root path whose whole UI comes from BuildRenderTree rather
    /// than markup.
    /// </summary>
    [Route("/")]
    public class DorisMain : ComponentBase
    {
        /// <summary>
        /// Rows per grid page. It starts at 30 and is replaced on first render and after each
        /// debounced resize by CalculateGridPageSize.
        /// </summary>
        private int GridPageSize = 30;

        /// <summary>
        /// Time of the most recent Debounce call. Each pending debounce timer compares against it
        /// to decide whether it is still the latest.
        /// </summary>
        private DateTime LastResizeCall = DateTime.MinValue;
        /// <summary>
        /// True only while ExportTo is writing a file; it switches the footer into its busy form
        /// and selects the export branch there.
        /// </summary>
        private bool Exporting = false;

        /// <summary>
        /// Set to Indeterminate while an export call is running and back to Determinate after it
        /// returns; RenderBusyFooter uses it to decide between a percentage bar and a full
        /// indeterminate bar.
        /// </summary>
        private ProgressBarMode ExportingProgressBarMode;

        public string CertKeyFilter;
        /// <summary>
        /// And/Or combination used by the grid across column filters; the footer dropdown edits it,
        /// FilterProcessingIssues sets Or and ClearFilters restores And.
        /// </summary>
        LogicalFilterOperator TheLogicalFilterOperator = LogicalFilterOperator.And;
        /// <summary>
        /// Set by LoadData from the grid's filter string; it shows the filter-operator dropdown and
        /// enables the clear-filters button.
        /// </summary>
        private bool HasFilter = false;
        /// <summary>
        /// Filled by the component reference capture when the grid renders, so it stays null until
        /// a dataset is open; callers that may run earlier check for null.
        /// </summary>
        RadzenDataGrid<DeathCertificateEntity> TheRadzenGrid;
        /// <summary>
        /// Number of rows matching the current filter. It is refreshed only when the filter text
        /// changes and is shown in the grid header.
        /// </summary>
        private int FilteredRowCount;
        /// <summary>
        /// Copy of FilteredRowCount taken in LoadData and passed to the grid as its Count, so the
        /// pager uses the filtered total and not the size of the current page.
        /// </summary>
        private int FakeCount;

        /// <summary>
        /// Only the current page of rows, materialised by LoadData and passed as the grid's Data.
        /// </summary>
        IEnumerable<DeathCertificateEntity> VisibleData;
        /// <summary>
        /// Last filter string used to compute FilteredRowCount; comparing against it avoids
        /// re-running the count query on page or sort changes.
        /// </summary>
        string earlierFilter = "";
        /// <summary>
        /// Raised for the duration of LoadData and bound to the grid's IsLoading parameter.
        /// </summary>
        bool IsLoading;

        [Inject]
        public IJSRuntime JSRuntime { get; set; } = default!;

        [Inject]
        IDorisConfig TheDorisConfig { get; set; }

        public string InputFileName { get; set; }
        /// <summary>
        /// Localised error message; non-null forces the busy footer, which shows it with a close
        /// button that resets it to null.
        /// </summary>
        public string Error { get; set; } = null;

        [Inject]
        public IFilePicker TheFilePicker { get; set; }

        [Inject]
        public DbDeathCertificateProvider DbDCProvider { get; set; }

        [Inject]
        DialogService TheDialogService { get; set; }

        public int GridCount { get; private set; } = 0;

        /// <summary>
        /// Shortcut to the config's language resource; L below performs the same lookup with the
        /// current language.
        /// </summary>
        public ILanguageResource TheLanguageResource => TheDorisConfig.TheLanguageResource;
        public Language TheLanguage => TheDorisConfig.TheLanguage;

        /// <summary>
        /// Subscribes to the config's three lifecycle events so each one re-renders this page
        /// through InvokeAsync, then blocks the calling thread in 200 ms sleeps until the language
        /// is initialised, so every L call during the first render finds its texts.
        /// </summary>
        protected override void OnInitialized()
        {
            // The handlers may be raised off the renderer's thread, so StateHasChanged is
            // marshalled with InvokeAsync and the returned task is discarded.
            TheDorisConfig.OnInitializing += (object sender, EventArgs e)
                => { _ = InvokeAsync(() => { StateHasChanged(); }); };
            TheDorisConfig.OnInitialized += (object sender, EventArgs e) =>
            {
                _ = InvokeAsync(() => { StateHasChanged(); });
            };
            TheDorisConfig.OnLanguageInitialized += (object sender, EventArgs e) =>
            {
                _ = InvokeAsync(() => { StateHasChanged(); });
            };
            // This loop sleeps the thread rather than awaiting, so OnInitialized does not return
            // until LanguageInitialized becomes true.
            while (!TheDorisConfig.LanguageInitialized)
            {
                System.Threading.Thread.Sleep(200);
            }

        }

        /// <summary>
        /// Looks up a text key in the config's language resource for the current language.
        /// ImportFromFile's error path treats a result equal to the key as a missing translation.
        /// </summary>
        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        /// <summary>
        /// On the first render only, hands JavaScript a reference to this component so it can call
        /// OnBrowserResize, then reads the current window height and sizes the grid page. This
        /// cannot run earlier because JS interop needs the rendered page.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var dotNetHelper = DotNetObjectReference.Create(this);
                // Registration is fire-and-forget; the window height below is awaited because the
                // page size depends on it.
                _ = JSRuntime.InvokeVoidAsync("ResizeHelper.registerResizeCallback", dotNetHelper);

                var windowHeight = await JSRuntime.InvokeAsync<int>("ResizeHelper.getWindowHeight");
                CalculateGridPageSize(windowHeight);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Runs action once after a quiet period. Every call starts its own timer and stamps
        /// LastResizeCall; when a timer fires it runs action only if more than the given
        /// milliseconds have passed since the latest stamp. Example with 800 ms: calls at 0 and 300
        /// ms; the first timer fires at 800 ms, sees only 500 ms since the second stamp and skips;
        /// the second fires near 1100 ms, sees just over 800 ms and runs.
        /// </summary>
        public void Debounce(Func<Task> action, int milliseconds = 500)
        {
            Timer timer = new Timer(milliseconds);
            // Each timer disposes itself after its first elapse, whether or not the action ran, so
            // it fires at most once.
            timer.Elapsed += async (s, e) =>
            {
                if (DateTime.Now - LastResizeCall > TimeSpan.FromMilliseconds(milliseconds))
                    await action();
                timer.Dispose();
            };
            // The stamp is written after the timer is created, so its own elapse measures from
            // this moment.
            LastResizeCall = DateTime.Now;
            timer.Start();
        }

        /// <summary>
        /// Called from JavaScript through the reference registered in OnAfterRenderAsync; resizes
        /// are debounced by 800 ms so a drag recomputes the page size once at the end.
        /// </summary>
        [JSInvokable]
        public async Task OnBrowserResize(int windowHeight)
        {
            Debounce(async () =>
            {
                _ = JSRuntime.InvokeVoidAsync("console.log", "resize process");
                CalculateGridPageSize(windowHeight);
                // The debounced action runs on a timer thread, so the re-render goes through
                // InvokeAsync.
                await InvokeAsync(() => { StateHasChanged(); });
            }, 800);
        }

        /// <summary>
        /// Converts a window height into rows per page: subtract a fixed 280, divide by 37.333 and
        /// truncate. Example: 1000 gives (1000 - 280) / 37.333 = 19.29, so 19 rows; 700 gives 11.
        /// Heights below 280 produce zero or a negative number, which is stored as is.
        /// </summary>
        private void CalculateGridPageSize(int windowHeight)
        {
            double height = 280;
            double rowHeight = 37.333;

            int pageSize = (int)((windowHeight - height) / rowHeight);
            GridPageSize = pageSize;
        }

        /// <summary>
        /// Lets the user pick a dataset file, flags the provider as opening so the footer shows a
        /// spinner, opens it, then copies the provider's count into the grid totals and reloads the
        /// grid if it exists. Any exception is logged to the temp file, shown as a localised error,
        /// and the provider is reset to notOpened.
        /// </summary>
        public async Task OpenDataset()
        {
            // Windows filters by file extension with its dot, Mac Catalyst by type identifiers
            // without one.
            var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.WinUI, new[] { ".dorisdb" } }, // file extension
            { DevicePlatform.MacCatalyst, new[] {"dorisdb" } }, // UTType values
        });

            PickOptions options = new()
            {
                FileTypes = customFileType,
            };

            try
            {
                Error = null;
                FileResult result = await TheFilePicker.PickAsync(options);
                // A null result means the picker was cancelled; nothing changes then.
                if (result != null)
                {
                    DbDCProvider.OpeningStatus = OpeningStatusEnum.beingOpened;
                    await InvokeAsync(() => { StateHasChanged(); });
                    // The short delay gives the re-render a chance to show the opening spinner
                    // before the open call runs.
                    await Task.Delay(300);
                    // The second argument is the status the provider is given once the open
                    // completes, which makes BuildRenderTree switch to the grid view.
                    await DbDCProvider.OpenDorisDb(
                        result.FullPath,
                        OpeningStatusEnum.doneOpening);
                    GridCount = DbDCProvider.Count;
                    // Both totals start at the full dataset size because no filter applies right
                    // after opening.
                    FilteredRowCount = GridCount;
                    if (TheRadzenGrid != null)
                    {
                        await TheRadzenGrid.Reload();
                    }
                    await InvokeAsync(() => { StateHasChanged(); });
                    await Task.Delay(300);
                }
            }
            catch (Exception ex)
            {
                SaveExceptionDetails(ex);
                Error = L("DORIS_UI_ProblemOpeningDataset");
                _ = JSRuntime.InvokeVoidAsync("console.log", "file picker exception" + ex.Message);
                DbDCProvider.OpeningStatus = OpeningStatusEnum.notOpened;
            }
        }

        /// <summary>
        /// Appends message, stack trace, source and target site for the exception and then each
        /// inner exception in turn to dorisexception.log in the user's temp folder, separating
        /// levels with a dashed line. The file grows across runs because text is appended.
        /// </summary>
        private void SaveExceptionDetails(Exception ex)
        {
            var exceptionDetails = new System.Text.StringBuilder();
            exceptionDetails.AppendLine("Exception Details:");
            while (ex != null)
            {
                exceptionDetails.AppendLine($"Message: {ex.Message}");
                exceptionDetails.AppendLine($"Stack Trace: {ex.StackTrace}");
                exceptionDetails.AppendLine($"Source: {ex.Source}");
                exceptionDetails.AppendLine($"Target Site: {ex.TargetSite}");
                exceptionDetails.AppendLine("-------------------------------");
                ex = ex.InnerException;
            }
            System.IO.File.AppendAllText(Path.Combine(Path.GetTempPath(), "dorisexception.log"), exceptionDetails.ToString());
        }

        /// <summary>
        /// Imports a JSON, CSV or XLSX file into a new dataset file in the default dataset folder.
        /// Steps: pick the source, mark the provider as importing, wait for config initialisation,
        /// confirm tabular imports, ask for a target name until it does not exist, then import with
        /// a refresh timer running. Cancelling a dialog restores the status held before the import
        /// started; any exception resets it to notOpened.
        /// </summary>
        public async Task ImportFromFile()
        {
            var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.WinUI, new[] { ".json", ".csv", ".xlsx" } }, // file extension
            { DevicePlatform.MacCatalyst, new[] {  "json", "csv", "xlsx" } }, // UTType values
        });

            PickOptions options = new()
            {
                FileTypes = customFileType
            };

            try
            {
                Error = null;
                FileResult result = await TheFilePicker.PickAsync(options);
                if (result != null)
                {
                    // Saved so a cancelled confirmation or name dialog puts back whatever was open
                    // before, instead of leaving the busy footer up.
                    OpeningStatusEnum statusBefore = DbDCProvider.OpeningStatus;
                    DbDCProvider.OpeningStatus = OpeningStatusEnum.beingImported;
                    await InvokeAsync(() => { StateHasChanged(); });
                    // Importing needs the full configuration, not just the language that
                    // OnInitialized waited for.
                    await CheckAndWaitForDorisConfigInitialization();

                    // Everything that does not end in "json" is treated as tabular (CSV or XLSX)
                    // and needs an extra confirmation; a non-true result, including a dismissed
                    // dialog, abandons the import.
                    if (!result.FileName.EndsWith("json"))
                    {
                        string message1 = L("DORIS_UI_TabularImportMessage1");
                        string message2 = L("DORIS_UI_TabularImportMessage2");
                        string message3 = L("DORIS_UI_TabularImportMessage3");

                        var choiceResult = await TheDialogService.Confirm(
                            $"<p>{message1}</p><p>{message2}</p><p>{message3}</p>", "",
                            new ConfirmOptions()
                            {
                                OkButtonText = L("DORIS_UI_OK"),
                                CancelButtonText = L("DORIS_UI_Cancel"),
                            });

                        if (choiceResult != true)
                        {
                            DbDCProvider.OpeningStatus = statusBefore;
                            return;
                        }
                    }
                  
                    string fn = result.FullPath;
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(fn);
                    string fileNameAndExtension = fileInfo.Name;
                    int extLength = fileInfo.Extension.Length;
                    // Range drops the extension's length from the end of the name, so "deaths.csv"
                    // with extension ".csv" becomes "deaths", which pre-fills the name dialog.
                    string fnWithoutExt = fileNameAndExtension[..^extLength];

                    string fileName;
                    // Repeats the name dialog until the chosen name has no existing .dorisdb file
                    // in the default folder; a null result means the dialog was cancelled.
                    while (true)
                    {
                        fileName = await TheDialogService.OpenAsync<FileNameDlg>(
                            "",
                            new Dictionary<string, object>()
                            {   { "Extension", "dorisdb" },
                                { "Folder",TheDorisConfig.DefaultDatasetFolder },
                                { "FileName",  fnWithoutExt } },
                            new DialogOptions()
                            {   Width = "50%",
                                ShowClose = false,
                                ShowTitle = false });
                        if (fileName == null)
                        {
                            DbDCProvider.OpeningStatus = statusBefore;
                            return;
                        }
                        bool fileNotSet = false;
                        if (File.Exists(Path.Combine(TheDorisConfig.DefaultDatasetFolder, fileName + ".dorisdb")))
                        {
                            string message = L("DORIS_UI_FileAlreadyExists");

                            await TheDialogService.Alert(
                                message + " <br/> " + fileName + ".dorisdb", "",
                                new ConfirmOptions()
                                {
                                    OkButtonText = L("DORIS_UI_OK")
                                });
                            // The name just rejected becomes the dialog's new default, so the user
                            // can edit it rather than retype it.
                            fnWithoutExt = fileName;
                            fileNotSet = true;
                        }
                        if (!fileNotSet)
                        {
                            break;
                        }
                    }
                    if (result.FileName.EndsWith("json"))
                    {
                        // A one-second repeating re-render keeps the import progress in the footer
                        // current while the provider works; it is disposed after the import and
                        // final render.
                        Timer t = TimerBasedRefresh(1000);
                        await DbDCProvider.ImportFromJsonAsync(result.FullPath, fileName);
                        GridCount = DbDCProvider.Count;
                        FilteredRowCount = GridCount;

                        await InvokeAsync(() => { StateHasChanged(); });
                        await Task.Delay(300);
                        t.Dispose();
                    }
                    else
                    {
                        // Excel input is first converted to a CSV file and fn then points at that
                        // file, so both tabular kinds go through the same CSV import with a comma
                        // separator.
                        if (result.FileName.EndsWith("xlsx"))
                        {
                            fn = ExcelToCsv.ConvertExcelToCsv(fn);
                        }
                        if (result != null)
                        {
                            Timer t = TimerBasedRefresh(1000);
                            await DbDCProvider.ImportFromCSVAsync(fn, ",", fileName);
                            GridCount = DbDCProvider.Count;
                            FilteredRowCount = GridCount;
                            if (TheRadzenGrid != null)
                            {
                                await TheRadzenGrid.Reload();
                            }
                            await InvokeAsync(() => { StateHasChanged(); });
                            await Task.Delay(400);
                            t.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SaveExceptionDetails(ex);
                Error = L("DORIS_UI_ProblemImportingFile");
                // Only an exception whose exact type is IOException and whose message contains the
                // phrase about another process gets the more specific message.
                if (ex.GetType() == typeof(IOException) && ex.Message.Contains("used by another process"))
                {
                    Error = L("DORIS_UI_ProblemImportingFileUsedByProcess");
                    // When the lookup returns the key itself, no translation exists, so a fixed
                    // English message is used instead.
                    if (Error == "DORIS_UI_ProblemImportingFileUsedByProcess")
                    {
                        Error = "Problem importing the file. The file might be open in another program. Close the other program and retry.";
                    }
                }
                _ = JSRuntime.InvokeVoidAsync("console.log", "file picker exception" + ex.Message);
                DbDCProvider.OpeningStatus = OpeningStatusEnum.notOpened;
            }
            // Runs after success, cancellation and failure alike, so the footer leaves its busy or
            // error state promptly.
            await InvokeAsync(() => { StateHasChanged(); });

        }


        /// <summary>
        /// Polls every 500 ms until the config reports full initialisation; it returns at once when
        /// already initialised.
        /// </summary>
        private async Task CheckAndWaitForDorisConfigInitialization()
        {
            while (!TheDorisConfig.Initialized)
            {
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Starts a repeating timer that re-renders the page on every tick, optionally pausing 100
        /// ms after each one. The timer runs until the caller disposes it, so each caller disposes
        /// it once its long operation ends, or in its catch block.
        /// </summary>
        private System.Timers.Timer TimerBasedRefresh(int intevalInMilliSeconds, bool includeDelay = false)
        {
            Timer aTimer = new Timer();
            aTimer.Elapsed += async (s, e) =>
            {
                await InvokeAsync(() => { StateHasChanged(); });
                if (includeDelay)
                {
                    await Task.Delay(100);
                }
            };
            aTimer.Interval = intevalInMilliSeconds;
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
            return aTimer;
        }


        /// <summary>
        /// Runs the provider's processing on a thread-pool thread so the UI stays responsive while
        /// the refresh timer redraws the progress bar from ProcessedCertificates. When it finishes,
        /// the timer is stopped, the grid reloaded, and a completion alert shown. With
        /// forceReprocess true the provider is asked to reprocess certificates that were already
        /// processed.
        /// </summary>
        private async Task InnerProcess(bool forceReprocess)
        {
            Timer t = TimerBasedRefresh(1000);
            // The task is started before the first re-render so the footer can show progress as
            // soon as the provider updates its counters.
            Task process = Task.Run(() => { DbDCProvider.Process(forceReprocess); });
            await InvokeAsync(() => { StateHasChanged(); });
            await Task.Delay(300);
            await process;
            t.Dispose();
            if (TheRadzenGrid != null)
            {
                await TheRadzenGrid.Reload();
            }
            await InvokeAsync(() => { StateHasChanged(); });

            await TheDialogService.Alert(L("DORIS_UI_DatasetProcessingComplete"), "",
                new ConfirmOptions()
                {
                    OkButtonText = L("DORIS_UI_OK")
                });

        }

        /// <summary>
        /// Marks the provider as processing before the work starts so the busy footer and disabled
        /// menus appear, waits for configuration, then processes without forcing.
        /// </summary>
        public async Task Process()
        {
            DbDCProvider.ProcessingStatus = ProcessingStatusEnum.beingProcessed;
            await InvokeAsync(() => { StateHasChanged(); });
            await Task.Delay(300);
            await CheckAndWaitForDorisConfigInitialization();
            await InnerProcess(forceReprocess: false);
        }

        /// <summary>
        /// Same sequence as Process but passes forceReprocess true; the menu offers it only once
        /// the dataset has been processed.
        /// </summary>
        public async Task ForceReprocess()
        {
            DbDCProvider.ProcessingStatus = ProcessingStatusEnum.beingProcessed;
            await InvokeAsync(() => { StateHasChanged(); });
            await Task.Delay(300);
            await CheckAndWaitForDorisConfigInitialization();
            await InnerProcess(forceReprocess: true);
        }

        public async Task OpenAbout()
        {
            await TheDialogService.OpenSideAsync<About>(L("DORIS_UI_About"), null, new SideDialogOptions() { CloseDialogOnOverlayClick = true, ShowMask = false });
        }
        public async Task OpenDatabaseInfo()
        {
            await TheDialogService.OpenSideAsync<DatabaseInfo>(L("DORIS_UI_DatasetInformation"), null, new SideDialogOptions() { CloseDialogOnOverlayClick = true, ShowMask = false, Width = "40%" });
        }


        public async Task ExportToCsv()
        {
            await ExportTo("csv");
        }

        public async Task ExportToExcel()
        {
            await ExportTo("xlsx");
        }
        public async Task ExportToJson()
        {
            await ExportTo("json");
        }
        public async Task ExportToAnacod()
        {
            await ExportTo("anacod");
        }
        /// <summary>
        /// Shared export routine. It confirms first when the dataset is unprocessed, asks for a
        /// folder and then a file name that does not exist yet, and runs the matching provider
        /// export with the refresh timer and Exporting flag set, then alerts with the name the
        /// provider returned. Cancelling the folder or name dialog returns quietly; exceptions are
        /// logged, shown as an error, and the timer disposed.
        /// </summary>
        async Task ExportTo(string fileFormatExtension)
        {
            // The original format is kept for the switch below, while the extension used for the
            // name dialog and existence check becomes csv for "anacod", because that export is a
            // CSV file.
            string fileFormat = fileFormatExtension;
            if (fileFormatExtension == "anacod")
            {
                fileFormatExtension = "csv";
            }
            if (await CheckProcessed())
            {
                Timer t = null;
                try
                {
                    // The folder picker opens at the user's Documents folder; a null Folder means
                    // no folder was chosen and nothing is exported.
                    FolderPickerResult res = await FolderPicker.PickAsync(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                    if (res.Folder != null)
                    {
                        string fileName;
                        bool fileNotSet;
                        do
                        {
                            fileNotSet = false;
                            fileName = await TheDialogService.OpenAsync<FileNameDlg>(
                                "",
                                new Dictionary<string, object>()
                                {
                                    { "Extension", fileFormatExtension },
                                    { "Folder", res.Folder.Path },
                                    { "FileName",  DbDCProvider.DorisDbFileName.Substring(
                                        0,DbDCProvider.DorisDbFileName.Length-8) } },
                                new DialogOptions()
                                {
                                    Width = "50%",
                                    ShowClose = false,
                                    ShowTitle = false
                                });
                            if (fileName == null)
                            {
                                return;
                            }
                            // An existing file with the chosen name and extension makes the loop
                            // show an alert and ask again; unlike import, the dialog keeps its
                            // original suggested name.
                            if (File.Exists(Path.Combine(res.Folder.Path, fileName + "." + fileFormatExtension)))
                            {
                                string message = L("DORIS_UI_FileAlreadyExists");

                                await TheDialogService.Alert(
                                    $"{message} <br/> {fileName}.{fileFormatExtension}",
                                    "",

                                    new ConfirmOptions()
                                    {
                                        OkButtonText = L("DORIS_UI_OK")
                                    });
                                fileNotSet = true;
                            }
                        }
                        while (fileNotSet);

                        t = TimerBasedRefresh(1000);
                        Exporting = true;
                        switch (fileFormat)
                        {
                            case "csv":
                                // The bar is shown indeterminate while the provider call runs and
                                // set back to determinate afterwards; RenderBusyFooter reads this
                                // mode.
                                ExportingProgressBarMode = ProgressBarMode.Indeterminate;

                                await InvokeAsync(() => { StateHasChanged(); });
                                fileName = await DbDCProvider.ExportToCsv(
                                    res.Folder.Path,
                                    fileName);
                                ExportingProgressBarMode = ProgressBarMode.Determinate;

                                break;
                            case "xlsx":
                                ExportingProgressBarMode = ProgressBarMode.Indeterminate;

                                await InvokeAsync(() => { StateHasChanged(); });
                                fileName = await DbDCProvider.ExportToExcel(
                                    res.Folder.Path,
                                    fileName);
                                ExportingProgressBarMode = ProgressBarMode.Determinate;

                                break;

                            case "json":
                                ExportingProgressBarMode = ProgressBarMode.Indeterminate;
                                await InvokeAsync(() => { StateHasChanged(); });
                                // JSON and ANACOD exports are wrapped in Task.Run so they run on a
                                // background thread while the refresh timer redraws the footer.
                                fileName = await Task.Run(() =>
                                {
                                    return DbDCProvider.ExportToJson(
                                        res.Folder.Path,
                                        fileName);
                                });
                                ExportingProgressBarMode = ProgressBarMode.Determinate;

                                break;
                            case "anacod":
                                ExportingProgressBarMode = ProgressBarMode.Indeterminate;
                                await InvokeAsync(() => { StateHasChanged(); });
                                fileName = await Task.Run(() =>
                                {
                                    return DbDCProvider.ExportToAnacod(
                                        res.Folder.Path,
                                        fileName);
                                });
                                ExportingProgressBarMode = ProgressBarMode.Determinate;

                                break;
                            default:
                                // Reached only if a new public export method passes a format
                                // missing from this switch; the catch below turns it into the
                                // export error message.
                                throw new Exception("Unknown export option");
                        }

                        // The timer is disposed only after Exporting is cleared, so the next
                        // render shows the idle footer.
                        Exporting = false;
                        t.Dispose();
                        await InvokeAsync(() => { StateHasChanged(); });
                        await Task.Delay(300);
                        await TheDialogService.Alert(
                            L("DORIS_UI_ExportComplete") + ": " + fileName,
                            "",
                            new ConfirmOptions()
                            {
                                OkButtonText = L("DORIS_UI_OK")
                            });
                    }

                }
                catch (Exception ex)
                {
                    SaveExceptionDetails(ex);
                    Error = L("DORIS_UI_ProblemExportingFile");
                    Exporting = false;
                    t?.Dispose();
                    _ = JSRuntime.InvokeVoidAsync("console.log", "file picker exception" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true when the provider's status is Processed; otherwise asks the user and
        /// returns true only for an explicit confirm, so a cancelled or dismissed dialog stops the
        /// export.
        /// </summary>
        public async Task<bool> CheckProcessed()
        {
            if (DbDCProvider.ProcessingStatus != ProcessingStatusEnum.Processed)
            {
                return await TheDialogService.Confirm(
                    L("DORIS_UI_DatasetNotProcessed"),
                    "",
                    new ConfirmOptions()
                    {
                        OkButtonText = L("DORIS_DC_General_Yes"),
                        CancelButtonText = L("DORIS_UI_Cancel"),
                    }) == true;

            }
            return true;
        }

        public async Task ChangeLanguage()
        {
            await TheDialogService.OpenAsync<LanguageChange>(L("DORIS_UI_ChangeLanguage"), null,
                new DialogOptions()
                {
                    Width = "50%",
                    ShowClose = true,
                    ShowTitle = true
                });
        }
        public async Task ChangeICDVersion()
        {
            await TheDialogService.OpenAsync<ICDVersionChange>(L("DORIS_UI_ChangeICDVersion"), null,
                new DialogOptions()
                {
                    Width = "50%",
                    ShowClose = true,
                    ShowTitle = true
                });
        }

        /// <summary>
        /// Replaces every column filter with a single one: TextMatchHasIssues equals true. The
        /// column is always added in RenderColumns, hidden by default, so this filter can apply
        /// even though the column is not shown.
        /// </summary>
        public async Task FilterTextToCodeIssues()
        {
            foreach (var column in TheRadzenGrid.ColumnsCollection)
            {
                column.ClearFilters();
            }
            RadzenDataGridColumn<DeathCertificateEntity> textMatchColumn =
                TheRadzenGrid.ColumnsCollection.Where(c => c.Property == "TextMatchHasIssues")
                .FirstOrDefault();
            textMatchColumn.SetFilterValue(true);
            textMatchColumn.SetFilterOperator(FilterOperator.Equals);
            await TheRadzenGrid.Reload();
        }

        /// <summary>
        /// Clears each column filter, restores the And operator, resets the grid's filter state and
        /// moves to the first page, which triggers LoadData with an empty filter.
        /// </summary>
        public async Task ClearFilters()
        {
            foreach (var column in TheRadzenGrid.ColumnsCollection)
            {
                column.ClearFilters();
            }
            TheLogicalFilterOperator = LogicalFilterOperator.And;
            TheRadzenGrid.Reset(true, false);
            await TheRadzenGrid.FirstPage(true);
        }

        /// <summary>
        /// Shows rows that have a reject flag or warnings: it clears all filters, sets Reject equal
        /// to "true" and Warnings not null, and combines them with Or. Both columns only exist when
        /// the dataset is processed or partially processed, and the button is rendered only when
        /// ProcessingStatus is Processed.
        /// </summary>
        public async Task FilterProcessingIssues()
        {
            foreach (var column in TheRadzenGrid.ColumnsCollection)
            {
                column.ClearFilters();
            }
            RadzenDataGridColumn<DeathCertificateEntity> rejectColumn =
                TheRadzenGrid.ColumnsCollection.Where(c => c.Property == "Reject")
                .FirstOrDefault();
            rejectColumn.SetFilterValue("true");
            rejectColumn.SetFilterOperator(FilterOperator.Equals);

            RadzenDataGridColumn<DeathCertificateEntity> warningsColumn =
                TheRadzenGrid.ColumnsCollection.Where(c => c.Property == "Warnings")
                .FirstOrDefault();
            warningsColumn.SetFilterValue("true");
            warningsColumn.SetFilterOperator(FilterOperator.IsNotNull);
            TheLogicalFilterOperator = LogicalFilterOperator.Or;
            // The short delay gives the re-render that applies the changed operator a chance to
            // run before the grid reloads with it.
            await Task.Delay(200);
            await TheRadzenGrid.Reload();
        }

        /// <summary>
        /// Shows the current dataset folder and asks to change it; on confirmation opens a folder
        /// picker, stores the chosen path in the config and in the app preferences under
        /// "defaultDatasetFolder", then confirms the new path. Exceptions, such as from a picker
        /// that returned no folder, are logged and shown as a localised error.
        /// </summary>
        public async Task SetDefaultDatasetFolder()
        {
            try
            {
                string message1 = TheDorisConfig.TheLanguageResource.GetText(
                    "DORIS_UI_CurrentFolderForDorisDatasets",
                    TheDorisConfig.TheLanguage);
                string message2 = TheDorisConfig.TheLanguageResource.GetText(
                    "DORIS_UI_ConfirmDatasetFolderChange",
                    TheDorisConfig.TheLanguage);

                var choiceResult = await TheDialogService.Confirm($"{message1} <br/> {TheDorisConfig.DefaultDatasetFolder}<br/> {message2}", "",
                    new ConfirmOptions()
                    {
                        OkButtonText = L("DORIS_DC_General_Yes"),
                        CancelButtonText = L("DORIS_UI_Cancel"),
                    });

                if (choiceResult == true)
                {
                    FolderPickerResult res = await FolderPicker.PickAsync(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                    TheDorisConfig.DefaultDatasetFolder = res.Folder.Path;
                    Preferences.Default.Set("defaultDatasetFolder", TheDorisConfig.DefaultDatasetFolder);
                    string message = TheDorisConfig.TheLanguageResource.GetText(
                        "DORIS_UI_DatasetFolderChanged",
                        TheDorisConfig.TheLanguage);
                    await TheDialogService.Alert(
                        message + "<br/> " + TheDorisConfig.DefaultDatasetFolder, "",
                        new ConfirmOptions()
                        {
                            OkButtonText = L("DORIS_UI_OK")
                        });
                }
            }
            catch (Exception ex)
            {
                SaveExceptionDetails(ex);
                Error = L("DORIS_UI_ProblemChangingDefaultDatasetLocation");
                _ = JSRuntime.InvokeVoidAsync("console.log", "exception" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the selected certificate in a full-width side dialog, passing the entity itself as
        /// the dialog component's parameter; it is wired to the Id cell's button in RenderColumns.
        /// </summary>
        public async Task OnRowSelected(DeathCertificateEntity entity)
        {
            await TheDialogService.OpenSideAsync<DeathCertificateComponent>(
                $"{L("DORIS_DC_DeathCertificate")} ({entity.Id})",
                new Dictionary<string, object>() {
                { "TheDeathCertificateEntity", entity } },
                new SideDialogOptions() { CloseDialogOnOverlayClick = true, ShowMask = false, ShowTitle = true, Width = "100%" });
        }

        /// <summary>
        /// The grid's LoadData callback, called for each page, sort or filter change. It builds a
        /// Dynamic LINQ query from the grid's filter and order strings over the provider's
        /// queryable, recounts matches only when the filter text changed, then materialises just
        /// the requested page. Example: Skip 60 and Top 30 return rows 61 to 90 of the filtered,
        /// sorted sequence.
        /// </summary>
        async Task LoadData(LoadDataArgs args)
        {
            IsLoading = true;
            // An empty filter string means no column filter is active.
            HasFilter = args.Filter != "";
            // Yielding lets the loading indicator render before the query runs.
            await Task.Yield();
            var query = DbDCProvider.GetDeathCertificateEntities();
            string newFilter = args.Filter;

            if (!string.IsNullOrEmpty(args.Filter))
            {
                // The grid's filter expression compares empty values with empty strings; rewriting
                // those comparisons to null makes them work as Dynamic LINQ null checks, e.g. Sex
                // == "" becomes Sex == null.
                newFilter = args.Filter.Replace("== \"\"", "== null").Replace("!= \"\"", "!= null");
                query = query.Where(newFilter);
            }


            // Counting the whole filtered set on every page change would repeat the same query, so
            // the count is cached per distinct filter text.
            if (earlierFilter != newFilter)
            {
                // Fill the Count variable without retrieving the actual data items
                await UpdateFilteredRowCount(newFilter);
                earlierFilter = newFilter;
            }

            if (!string.IsNullOrEmpty(args.OrderBy))
            {
                query = query.OrderBy(args.OrderBy);
            }

            // The grid's Count must be the filtered total for the pager to show the right number
            // of pages.
            FakeCount = FilteredRowCount;
            VisibleData = query.Skip((int)args.Skip).Take((int)args.Top).ToList();
         

            IsLoading = false;
        }

        /// <summary>
        /// Sets FilteredRowCount to the provider's Count when there is no filter, otherwise to the
        /// count of the Dynamic LINQ query with this filter applied, and re-renders so the header
        /// count updates.
        /// </summary>
        public async Task UpdateFilteredRowCount(string newFilter)
        {
            if (string.IsNullOrEmpty(newFilter))
            {
                FilteredRowCount = DbDCProvider.Count;
            }
            else
            {
                FilteredRowCount = DbDCProvider.GetDeathCertificateEntities().Where(newFilter).Count();
            }
            await InvokeAsync(() => { StateHasChanged(); });
        }

        /// <summary>
        /// Builds the whole page: header, menu, one of two footers, an intro panel while no dataset
        /// is open, and the toolbar and grid once a dataset is open. Helper methods add their own
        /// offsets to the sequence number they are given, so callers space their calls apart: 10
        /// for menu items and columns, 20 for filter buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "top-row  pt-4 pb-4");
            builder.AddMarkupContent(2, "<img src=\"logo.png\" height=\"80\" class=\"m-4\">");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "doristitle");
            builder.AddMarkupContent(5, "<h1 style=\"color:#0050A0\">DORIS</h1>");
            builder.OpenElement(6, "h2");
            builder.AddContent(7, L("DORIS_Web_Main_SecondaryTitle"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "article");
            builder.AddAttribute(11, "class", "content px-4");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "menu");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "material-icons-two-tone");
            builder.OpenComponent<RadzenMenu>(16);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderMenu);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Any ongoing import, open, processing or export, or a pending error, selects the busy
            // footer; otherwise the idle footer shows only the initialising notice.
            if (DbDCProvider.OpeningStatus == OpeningStatusEnum.beingImported
                || DbDCProvider.OpeningStatus == OpeningStatusEnum.beingOpened
                || DbDCProvider.ProcessingStatus == ProcessingStatusEnum.beingProcessed
                || Exporting
                || Error != null)
            {
                builder.OpenComponent<RadzenFooter>(20);
                builder.AddAttribute(21, "ChildContent", (RenderFragment)RenderBusyFooter);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenFooter>(22);
                builder.AddAttribute(23, "ChildContent", (RenderFragment)RenderIdleFooter);
                builder.CloseComponent();
            }

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "wrapper");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "topsection");
            // The intro panel appears only while no dataset is open; while opening or importing,
            // both sections stay empty.
            if (DbDCProvider.OpeningStatus == OpeningStatusEnum.notOpened)
            {
                builder.OpenComponent<DorisInfo>(34);
                builder.AddComponentParameter(35, "TheLanguage", TheDorisConfig.TheLanguage);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "bottomsection");
            // The toolbar and grid exist only once a dataset is fully open; the grid reference is
            // captured here.
            if (DbDCProvider.OpeningStatus == OpeningStatusEnum.doneOpening)
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "topline");

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "flexent");
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "Style", "display:inline-block;width:calc((100vw - 700px))");
                builder.AddAttribute(48, "class", "rz-border-radius rz-background-color-white pt-1 pb-1 px-6 ");
                builder.OpenComponent<RadzenText>(49);
                builder.AddAttribute(50, "ChildContent", (RenderFragment)RenderDatasetTitle);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "flexent logicop");
                // The And/Or dropdown appears only while a filter is active. Its Change reloads
                // the grid, and ValueChanged writes the choice back into TheLogicalFilterOperator,
                // which is passed to the grid.
                if (HasFilter)
                {
                    builder.OpenElement(62, "span");
                    builder.AddContent(63, L("DORIS_UI_FilterOperator"));
                    builder.CloseElement();

                    builder.OpenComponent<RadzenDropDown<LogicalFilterOperator>>(64);
                    builder.AddComponentParameter(65, "Style", "width:80px;font-size:0.9em;height:30px;");
                    builder.AddComponentParameter(66, "Data", Enum.GetValues(typeof(LogicalFilterOperator)));
                    builder.AddComponentParameter(67, "Change", EventCallback.Factory.Create<object>(this, args => TheRadzenGrid.Reload()));
                    builder.AddComponentParameter(68, "Value", TheLogicalFilterOperator);
                    builder.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<LogicalFilterOperator>(this, value => { TheLogicalFilterOperator = value; }));
                    builder.AddComponentParameter(70, "ValueExpression", (Expression<Func<LogicalFilterOperator>>)(() => TheLogicalFilterOperator));
                    builder.AddComponentParameter(71, "Template", (RenderFragment<object>)(context => item =>
                    {
                        item.AddContent(0, Enum.GetName((LogicalFilterOperator)context));
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "filterbuttons");
                builder.OpenElement(82, "span");
                builder.AddAttribute(83, "Style", "float:right;margin-right:4px;margin-top:8px;");
                // The text-to-code button needs textual cause-of-death data, and the
                // processing-issues button needs a processed dataset because its filters target
                // the result columns.
                if (DbDCProvider.ContainsTextualData)
                {
                    AddFilterButton(builder, 90, FilterTextToCodeIssues, "subtitles", ButtonStyle.Success,
                        L("DORIS_UI_T2CConversionIssues"), iconColor: "#cf5243");
                }
                if (DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processed)
                {
                    AddFilterButton(builder, 110, FilterProcessingIssues, "sync_problem", ButtonStyle.Success,
                        L("DORIS_UI_ProcessingIssues"), iconColor: "#cf5243");
                }
                AddFilterButton(builder, 130, ClearFilters, "filter_alt_off", ButtonStyle.Secondary,
                    L("DORIS_UI_ClearAllFilters"), disabled: !HasFilter);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<RadzenDataGrid<DeathCertificateEntity>>(200);
                // Data, Count and IsLoading all come from LoadData, so the grid pages on the
                // provider side rather than loading every row.
                builder.AddComponentParameter(201, "Data", VisibleData);
                builder.AddComponentParameter(202, "Count", FakeCount);
                builder.AddComponentParameter(203, "IsLoading", IsLoading);
                builder.AddComponentParameter(204, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, LoadData));
                builder.AddComponentParameter(205, "AllowVirtualization", false);
                builder.AddComponentParameter(206, "AllowFiltering", true);
                builder.AddComponentParameter(207, "AllowColumnResize", true);
                builder.AddComponentParameter(208, "ColumnWidth", "150px");
                builder.AddComponentParameter(209, "FilterPopupRenderMode", PopupRenderMode.Initial);
                builder.AddComponentParameter(210, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
                builder.AddComponentParameter(211, "LogicalFilterOperator", TheLogicalFilterOperator);
                builder.AddComponentParameter(212, "AllowSorting", true);
                builder.AddComponentParameter(213, "AllowColumnPicking", true);
                builder.AddComponentParameter(214, "AllowPaging", true);
                builder.AddComponentParameter(215, "PagerPosition", PagerPosition.Bottom);
                builder.AddComponentParameter(216, "PagerAlwaysVisible", true);
                builder.AddComponentParameter(217, "PageSize", GridPageSize);
                builder.AddComponentParameter(218, "PagerHorizontalAlign", HorizontalAlign.Center);
                builder.AddComponentParameter(219, "ColumnsShowingText", L("DORIS_UI_Grid_ColumnsShowingText"));
                builder.AddComponentParameter(220, "AllColumnsText", L("DORIS_UI_Grid_AllColumnsText"));
                builder.AddComponentParameter(221, "FilterText", L("DORIS_UI_Grid_FilterText"));
                builder.AddComponentParameter(222, "AndOperatorText", L("DORIS_UI_Grid_AndOperatorText"));
                builder.AddComponentParameter(223, "OrOperatorText", L("DORIS_UI_Grid_OrOperatorText"));
                builder.AddComponentParameter(224, "ContainsText", L("DORIS_UI_Grid_ContainsText"));
                builder.AddComponentParameter(225, "DoesNotContainText", L("DORIS_UI_Grid_DoesNotContainText"));
                builder.AddComponentParameter(226, "EqualsText", L("DORIS_UI_Grid_EqualsText"));
                builder.AddComponentParameter(227, "NotEqualsText", L("DORIS_UI_Grid_NotEqualsText"));
                builder.AddComponentParameter(228, "StartsWithText", L("DORIS_UI_Grid_StartsWithText"));
                builder.AddComponentParameter(229, "EndsWithText", L("DORIS_UI_Grid_EndsWithText"));
                builder.AddComponentParameter(230, "IsEmptyText", L("DORIS_UI_Grid_IsEmptyText"));
                builder.AddComponentParameter(231, "IsNotEmptyText", L("DORIS_UI_Grid_IsNotEmptyText"));
                builder.AddComponentParameter(232, "IsNullText", L("DORIS_UI_Grid_IsNullText"));
                builder.AddComponentParameter(233, "IsNotNullText", L("DORIS_UI_Grid_IsNotNullText"));
                builder.AddComponentParameter(234, "ClearFilterText", L("DORIS_UI_Grid_ClearFilterText"));
                builder.AddComponentParameter(235, "ApplyFilterText", L("DORIS_UI_Grid_ApplyFilterText"));
                builder.AddComponentParameter(236, "Style", "width:calc(100vw - 60px);height:calc(100vh - 120px)");
                // HeaderTemplate and Columns are render fragments given by method groups, so they
                // are rebuilt with the grid's own render.
                builder.AddAttribute(237, "HeaderTemplate", (RenderFragment)RenderFilterCount);
                builder.AddAttribute(238, "Columns", (RenderFragment)RenderColumns);
                builder.AddComponentReferenceCapture(239, value => TheRadzenGrid = (RadzenDataGrid<DeathCertificateEntity>)value);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds four top-level menus. The Data menu is locked while an open or import is in
        /// progress or processing runs, Export and dataset information need an open dataset, and
        /// Compute needs an open dataset, with its first item disabled once processing is done and
        /// the advanced reprocess item enabled only then.
        /// </summary>
        private void RenderMenu(RenderTreeBuilder builder)
        {
            bool datasetOpen = DbDCProvider.OpeningStatus == OpeningStatusEnum.doneOpening;
            bool processed = DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processed;

            // The condition is true when the status is neither notOpened nor doneOpening, i.e.
            // during opening or importing, or while processing runs.
            AddMenuItem(builder, 0, L("DORIS_UI_Data"), "folder_open",
                disabled: (DbDCProvider.OpeningStatus != OpeningStatusEnum.notOpened && !datasetOpen)
                    || DbDCProvider.ProcessingStatus == ProcessingStatusEnum.beingProcessed,
                childContent: dataMenu =>
                {
                    AddMenuItem(dataMenu, 0, L("DORIS_UI_OpenDorisDataset"), "open_in_new", OpenDataset);
                    AddMenuItem(dataMenu, 10, L("DORIS_UI_Import"), "upload_file", ImportFromFile);
                    AddMenuItem(dataMenu, 20, L("DORIS_UI_Export"), "save",
                        disabled: !datasetOpen,
                        childContent: exportMenu =>
                        {
                            AddMenuItem(exportMenu, 0, L("DORIS_UI_ExportExcel"), "save", ExportToExcel);
                            AddMenuItem(exportMenu, 10, L("DORIS_UI_ExportCSV"), "save", ExportToCsv);
                            AddMenuItem(exportMenu, 20, L("DORIS_UI_ExportJSON"), "save", ExportToJson);
                            AddMenuItem(exportMenu, 30, L("DORIS_UI_ExportANACOD"), "save", ExportToAnacod);
                        });
                    AddMenuItem(dataMenu, 30, L("DORIS_UI_DatasetInformation"), "info", OpenDatabaseInfo,
                        disabled: !datasetOpen);
                });

            AddMenuItem(builder, 10, L("DORIS_Web_WS_Compute"), "loop",
                disabled: !datasetOpen,
                childContent: computeMenu =>
                {
                    // The label switches to the already-processed text once processing is
                    // complete, and the item is disabled then.
                    AddMenuItem(computeMenu, 0,
                        processed ? L("DORIS_UI_CertificatesHaveBeenProcessed") : L("DORIS_UI_ProcessCertificates"),
                        "loop", Process, disabled: processed);
                    AddMenuItem(computeMenu, 10, L("DORIS_UI_Advanced"), null,
                        disabled: !datasetOpen || !processed,
                        childContent: advancedMenu =>
                        {
                            AddMenuItem(advancedMenu, 0, L("DORIS_UI_ReProcessCertificates"), "loop", ForceReprocess,
                                disabled: !datasetOpen || !processed);
                        });
                });

            AddMenuItem(builder, 20, L("DORIS_Web_WS_Settings"), "settings",
                childContent: settingsMenu =>
                {
                    AddMenuItem(settingsMenu, 0, L("DORIS_UI_ChangeLanguage"), "language", ChangeLanguage);
                    AddMenuItem(settingsMenu, 10, L("DORIS_UI_ChangeICDVersion"), "manage_history", ChangeICDVersion);
                    AddMenuItem(settingsMenu, 20, L("DORIS_UI_ChangeDatasetFolder"), "folder_open", SetDefaultDatasetFolder);
                });

            // These items navigate through their Path instead of a click handler; the last two
            // open side dialogs inside the app.
            AddMenuItem(builder, 30, L("Info"), "help",
                childContent: infoMenu =>
                {
                    AddMenuItem(infoMenu, 0, L("User_Guide"), "menu_book",
                        path: "https://docs.example/doris/en/doris-desktop-user-guide/");
                    AddMenuItem(infoMenu, 10, L("DORIS_UI_ExcelCSVFormatSpecification"), "description",
                        path: "https://docs.example/doris/en/csv-excel-format/");
                    AddMenuItem(infoMenu, 20, L("DORIS_UI_StandardDeathCertificateSpecification"), "description",
                        path: "https://docs.example/doris/en/json-format/");
                    AddMenuItem(infoMenu, 30, L("ICD-11_Reference_Guide"), "menu_book",
                        path: "https://docs.example/icd11referenceguide/en/html/index.html");
                    AddMenuItem(infoMenu, 40, L("DORIS_UI_DatasetInformation"), "info", OpenDatabaseInfo,
                        disabled: !datasetOpen);
                    AddMenuItem(infoMenu, 50, L("DORIS_UI_About"), "info", OpenAbout);
                });
        }

        /// <summary>
        /// Adds one RadzenMenuItem using offsets 1 to 6 from the given sequence, so callers space
        /// items by at least 10. Click, icon, path and child content are emitted only when
        /// non-null, while Text and Disabled are always set.
        /// </summary>
        private void AddMenuItem(RenderTreeBuilder builder, int sequence, string text, string icon,
            Func<Task> click = null, bool disabled = false, string path = null, RenderFragment childContent = null)
        {
            builder.OpenComponent<RadzenMenuItem>(sequence);
            if (click != null)
            {
                builder.AddComponentParameter(sequence + 1, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, click));
            }
            builder.AddComponentParameter(sequence + 2, "Text", text);
            if (icon != null)
            {
                builder.AddComponentParameter(sequence + 3, "Icon", icon);
            }
            builder.AddComponentParameter(sequence + 4, "Disabled", disabled);
            if (path != null)
            {
                builder.AddComponentParameter(sequence + 5, "Path", path);
            }
            if (childContent != null)
            {
                builder.AddAttribute(sequence + 6, "ChildContent", childContent);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows progress for the current busy state, checked in order import, open, processing,
        /// export, then any error with a dismiss button, and finally the initialising notice.
        /// Counts use en-US number formatting, so 12345 appears as 12,345.
        /// </summary>
        private void RenderBusyFooter(RenderTreeBuilder builder)
        {
            CultureInfo numberCulture = CultureInfo.CreateSpecificCulture("en-US");

            if (DbDCProvider.OpeningStatus == OpeningStatusEnum.beingImported)
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "messagetext");
                builder.AddContent(2, L("DORIS_UI_Importing"));
                builder.AddContent(3, ":");
                builder.CloseElement();
                // A record total of -1 means the file's size is not known in advance, so a spinner
                // and a running count replace the percentage bar.
                if (DbDCProvider.RecordsInFileBeingImported != -1)
                {
                    // The percentage is loaded times 100 over the total; e.g. 250 of 1000 gives
                    // 25.
                    AddProgressBar(builder, 10,
                        DbDCProvider.LoadedCertificates * 100 / DbDCProvider.RecordsInFileBeingImported, true);
                    builder.AddContent(20, "(");
                    builder.AddContent(21, DbDCProvider.LoadedCertificates.ToString("N0", numberCulture));
                    builder.AddContent(22, ")");
                }
                else
                {
                    builder.AddMarkupContent(23, "<img src=\"loading.gif\"> ");
                    builder.OpenElement(24, "span");
                    builder.AddContent(25, DbDCProvider.LoadedCertificates.ToString("N0", numberCulture));
                    builder.CloseElement();
                }
            }
            else if (DbDCProvider.OpeningStatus == OpeningStatusEnum.beingOpened)
            {
                builder.OpenElement(30, "div");
                builder.AddMarkupContent(31, "<img src=\"loading.gif\">");
                builder.AddContent(32, L("DORIS_UI_Opening"));
                builder.CloseElement();
            }
            else if (DbDCProvider.ProcessingStatus == ProcessingStatusEnum.beingProcessed)
            {
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "messagetext");
                builder.AddContent(42, L("DORIS_UI_Processing"));
                builder.CloseElement();
                AddProgressBar(builder, 50,
                    DbDCProvider.ProcessedCertificates * 100 / DbDCProvider.Count, true);
                builder.AddContent(60, "(");
                builder.AddContent(61, DbDCProvider.ProcessedCertificates.ToString("N0", numberCulture));
                builder.AddContent(62, ")");
            }
            else if (Exporting)
            {
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "messagetext");
                builder.AddContent(72, L("DORIS_UI_Exporting"));
                builder.CloseElement();
                // While the provider export call runs the mode is indeterminate and the bar gets a
                // full value of 100 without a label; otherwise it shows exported records as a
                // percentage of Count.
                bool determinate = ExportingProgressBarMode == ProgressBarMode.Determinate;
                AddProgressBar(builder, 80,
                    determinate ? DbDCProvider.RecordsInFileBeingExported * 100 / DbDCProvider.Count : 100,
                    determinate, ExportingProgressBarMode);
                builder.AddContent(90, "(");
                builder.AddContent(91, DbDCProvider.RecordsInFileBeingExported.ToString("N0", numberCulture));
                builder.AddContent(92, ")");
            }

            if (Error != null)
            {
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "error");
                builder.AddContent(102, Error);
                builder.OpenComponent<RadzenButton>(103);
                builder.AddComponentParameter(104, "Style", "float:right");
                // Clearing Error lets the next render return to the idle footer when nothing else
                // is busy.
                builder.AddComponentParameter(105, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Error = null; }));
                builder.AddComponentParameter(106, "Icon", "close");
                builder.AddComponentParameter(107, "ButtonStyle", ButtonStyle.Base);
                builder.AddComponentParameter(108, "Variant", Variant.Text);
                builder.AddComponentParameter(109, "Size", ButtonSize.Small);
                builder.CloseComponent();
                builder.CloseElement();
            }

            RenderInitializing(builder, 120);
        }

        private void RenderIdleFooter(RenderTreeBuilder builder)
        {
            RenderInitializing(builder, 0);
        }

        /// <summary>
        /// Adds a spinner and the initialising text while basic configuration has not finished. It
        /// casts the injected config to the app's concrete DorisConfig to read BasicInitialized,
        /// and uses sequence through sequence plus 3.
        /// </summary>
        private void RenderInitializing(RenderTreeBuilder builder, int sequence)
        {
            if (!((DorisDesktop.DorisConfig)TheDorisConfig).BasicInitialized)
            {
                builder.AddMarkupContent(sequence, "<img src=\"loading.gif\"> ");
                builder.OpenElement(sequence + 1, "span");
                builder.AddAttribute(sequence + 2, "class", "messagetext");
                builder.AddContent(sequence + 3, L("DORIS_UI_Initializing"));
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Adds a 200-wide progress bar on a 0 to 100 scale using offsets 1 to 6 from sequence.
        /// </summary>
        private static void AddProgressBar(RenderTreeBuilder builder, int sequence, double value, bool showValue,
            ProgressBarMode mode = ProgressBarMode.Determinate)
        {
            builder.OpenComponent<RadzenProgressBar>(sequence);
            builder.AddComponentParameter(sequence + 1, "Style", "display:inline-block;width:200px");
            builder.AddComponentParameter(sequence + 2, "Value", value);
            builder.AddComponentParameter(sequence + 3, "Min", 0d);
            builder.AddComponentParameter(sequence + 4, "Max", 100d);
            builder.AddComponentParameter(sequence + 5, "ShowValue", showValue);
            builder.AddComponentParameter(sequence + 6, "Mode", mode);
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the dataset name without its extension, the certificate count with the current
        /// culture's thousands separators, and a button that opens the dataset information panel.
        /// </summary>
        private void RenderDatasetTitle(RenderTreeBuilder builder)
        {
            builder.AddContent(0, DbDCProvider.DorisDbFileNameWOExtension);
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "Style", "float:right;margin-right:4px");
            builder.AddContent(3, "(");
            builder.AddContent(4, DbDCProvider.Count.ToString("N0"));
            builder.AddMarkupContent(5, ")&nbsp;");
            builder.OpenComponent<RadzenButton>(6);
            builder.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDatabaseInfo));
            builder.AddComponentParameter(8, "Icon", "info");
            builder.AddComponentParameter(9, "Shade", Shade.Lighter);
            builder.AddComponentParameter(10, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddComponentParameter(11, "Variant", Variant.Flat);
            builder.AddComponentParameter(12, "Size", ButtonSize.Small);
            builder.AddComponentParameter(13, "title", L("DORIS_UI_DatasetInformation"));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Adds a small icon-only outlined button using offsets 1 to 10 from sequence, which is why
        /// BuildRenderTree spaces its filter buttons by 20. The button's title attribute is the
        /// tooltip text.
        /// </summary>
        private void AddFilterButton(RenderTreeBuilder builder, int sequence, Func<Task> click, string icon,
            ButtonStyle buttonStyle, string title, string iconColor = null, bool disabled = false)
        {
            builder.OpenComponent<RadzenButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "Text", "");
            builder.AddComponentParameter(sequence + 2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            builder.AddComponentParameter(sequence + 3, "Icon", icon);
            builder.AddComponentParameter(sequence + 4, "Shade", Shade.Lighter);
            builder.AddComponentParameter(sequence + 5, "ButtonStyle", buttonStyle);
            builder.AddComponentParameter(sequence + 6, "title", title);
            builder.AddComponentParameter(sequence + 7, "Variant", Variant.Outlined);
            if (iconColor != null)
            {
                builder.AddComponentParameter(sequence + 8, "IconColor", iconColor);
            }
            builder.AddComponentParameter(sequence + 9, "Size", ButtonSize.Small);
            builder.AddComponentParameter(sequence + 10, "Disabled", disabled);
            builder.CloseComponent();
        }

        /// <summary>
        /// Header line showing the cached FilteredRowCount, so it changes only when LoadData or
        /// UpdateFilteredRowCount recomputes it.
        /// </summary>
        private void RenderFilterCount(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "filtercount");
            builder.OpenComponent<RadzenText>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(0, "Records found: ");
                text.AddContent(1, FilteredRowCount.ToString("N0"));
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Defines every grid column. The frozen Id column renders a button that opens the
        /// certificate. Cause-of-death lines A to D are visible by default and E hidden; text and
        /// auto-coded columns show only when the dataset holds text or is preprocessed. Result
        /// columns exist only for a processed or partially processed dataset, and
        /// TextMatchHasIssues is always present but hidden so FilterTextToCodeIssues can filter on
        /// it.
        /// </summary>
        private void RenderColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<DeathCertificateEntity>>(0);
            builder.AddComponentParameter(1, "Property", "Id");
            builder.AddComponentParameter(2, "Title", "Id");
            builder.AddComponentParameter(3, "Frozen", true);
            builder.AddComponentParameter(4, "Width", "75px");
            builder.AddAttribute(5, "Template", (RenderFragment<DeathCertificateEntity>)(data => cell =>
            {
                cell.OpenComponent<RadzenButton>(0);
                // The lambda captures this row's entity, so each button opens its own certificate.
                cell.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnRowSelected(data)));
                cell.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Secondary);
                cell.AddComponentParameter(3, "Variant", Variant.Text);
                cell.AddComponentParameter(4, "Size", ButtonSize.ExtraSmall);
                cell.AddComponentParameter(5, "Text", data.Id.ToString());
                cell.AddComponentParameter(6, "class", "ps-3 pe-3 m-0 align-content-center");
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            AddColumn(builder, 10, "CertificateKey", "Key", width: "75px", frozen: true);
            AddColumn(builder, 20, "EstimatedAge", L("DORIS_DC_AdministrativeDataEstimatedAge"), width: "75px");
            AddColumn(builder, 30, "Sex", L("DORIS_DC_AdministrativeDataSex"), width: "75px");
            AddColumn(builder, 40, "DateBirth", L("DORIS_DC_AdministrativeDataDateOfBirth"), false);
            AddColumn(builder, 50, "DateDeath", L("DORIS_DC_AdministrativeDataDateOfDeath"), false);

            AddCauseOfDeathLineColumns(builder, 100, "A", true);
            AddCauseOfDeathLineColumns(builder, 200, "B", true);
            AddCauseOfDeathLineColumns(builder, 300, "C", true);
            AddCauseOfDeathLineColumns(builder, 400, "D", true);
            AddCauseOfDeathLineColumns(builder, 500, "E", false);

            AddColumn(builder, 600, "CauseOfDeathCodePart2", L("Code") + " P2");
            AddColumn(builder, 610, "CauseOfDeathURIPart2", "URI Part2", false);
            AddColumn(builder, 620, "CauseOfDeathTextPart2", L("DORIS_UI_Text") + " P2", DbDCProvider.ContainsTextualData);
            AddColumn(builder, 630, "ProcessedCauseOfDeathCodePart2", L("Code") + " P2 (" + L("DORIS_UI_Auto") + ")", DbDCProvider.DataPreprocessed);
            AddColumn(builder, 640, "ProcessedCauseOfDeathURIPart2", "URI Part2 (auto)", false);
            AddColumn(builder, 650, "ProcessedCauseOfDeathMatchLevelPart2", L("DORIS_UI_Match") + " P2", DbDCProvider.DataPreprocessed);
            AddColumn(builder, 660, "ProcessedCauseOfDeathAutoCodingMessagePart2", L("DORIS_UI_AutoCodingMessage") + " P2", false);
            AddColumn(builder, 670, "ProcessedCauseOfDeathEntityTitlePart2", L("DORIS_UI_ICDTitle") + " P2");

            AddColumn(builder, 700, "SurgeryWasPerformed", L("DORIS_DC_SurgeryWasPerformed"), false);
            AddColumn(builder, 710, "SurgeryDate", L("DORIS_DC_SurgeryDate"), false);
            AddColumn(builder, 720, "SurgeryReason", L("DORIS_DC_SurgeryReason"), false);

            AddColumn(builder, 730, "AutopsyWasRequested", L("DORIS_DC_SurgeryAutopsy"), false);
            AddColumn(builder, 740, "AutopsyFindings", L("DORIS_DC_SurgeryFindings"), false);

            AddColumn(builder, 750, "MannerOfDeath", L("DORIS_DC_MannerOfDeath"), false);
            AddColumn(builder, 760, "MannerOfDeathDateOfExternalCauseOrPoisoning", L("DORIS_DC_MannerOfDeathDate"), false);
            AddColumn(builder, 770, "MannerOfDeathDescriptionExternalCause", L("DORIS_DC_MannerOfDeathDescribeHow"), false);
            AddColumn(builder, 780, "MannerOfDeathPlaceOfOccuranceExternalCause", L("DORIS_DC_MannerOfDeathPlaceLabel"), false);

            AddColumn(builder, 790, "FetalOrInfantDeathMultiplePregnancy", L("DORIS_DC_FetalOrInfantDeathMultiplePregnancy"), false);
            AddColumn(builder, 800, "FetalOrInfantDeathStillborn", L("DORIS_DC_FetalOrInfantDeathStillborn"), false);
            AddColumn(builder, 810, "FetalOrInfantDeathDeathWithin24h", L("DORIS_DC_FetalOrInfantDeathIfDeathWithin"), false);
            AddColumn(builder, 820, "FetalOrInfantDeathBirthWeight", L("DORIS_DC_FetalOrInfantDeathBirthWeight"), false);
            AddColumn(builder, 830, "FetalOrInfantDeathPregnancyWeeks", L("DORIS_DC_FetalOrInfantDeathCompletedWeeks"), false);
            AddColumn(builder, 840, "FetalOrInfantDeathAgeMother", L("DORIS_DC_FetalOrInfantDeathAgeOfMother"), false);
            AddColumn(builder, 850, "FetalOrInfantDeathPerinatalDescription", L("DORIS_DC_FetalOrInfantDeathPerinatal"), false);

            AddColumn(builder, 860, "MaternalDeathWasPregnant", L("DORIS_DC_MaternalDeathPregnant"), false);
            AddColumn(builder, 870, "MaternalDeathTimeFromPregnancy", L("DORIS_DC_MaternalDeathTimeFromPregnancy"), false);
            AddColumn(builder, 880, "MaternalDeathPregnancyContribute", L("DORIS_DC_MaternalDeathPregnancyContribute"), false);

            AddColumn(builder, 900, "UnderlyingCauseOfDeath", L("DORIS_UI_UnderlyingCauseOfDeathStated"));
            // These columns are added only in these two states, so filters that look them up by
            // property find them only then.
            if (DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processed
                || DbDCProvider.ProcessingStatus == ProcessingStatusEnum.partiallyProcessed)
            {
                const string resultHeaderCss = "rz-background-color-secondary-lighter";
                AddColumn(builder, 910, "UnderlyingCauseOfDeathComputed", L("DORIS_Web_WS_UnderlyingCauseOfDeath"), headerCssClass: resultHeaderCss);
                AddColumn(builder, 920, "ClusterUnderlyingCauseOfDeathComputed", L("DORIS_Web_WS_IntegralUnderlyingCauseOfDeath"), headerCssClass: resultHeaderCss);
                AddColumn(builder, 930, "Reject", L("DORIS_UI_Reject"), headerCssClass: resultHeaderCss);
                AddColumn(builder, 940, "Errors", L("DORIS_Web_WS_ReportErrors"), headerCssClass: resultHeaderCss);
                AddColumn(builder, 950, "Warnings", L("DORIS_Web_WS_ReportWarnings"), headerCssClass: resultHeaderCss);
                AddColumn(builder, 960, "Report", L("DORIS_Web_WS_Report"), headerCssClass: resultHeaderCss);
            }
            AddColumn(builder, 970, "TextMatchHasIssues", L("DORIS_UI_TextMatchHasIssues"), false);
        }

        /// <summary>
        /// Adds the nine columns for one cause-of-death line, suffixing each property with the line
        /// letter, e.g. "A" gives CauseOfDeathCodeA to IntervalA. Offsets run from 0 to 80 plus
        /// AddColumn's own 6, so callers space lines by 100. URI and auto-coding message columns
        /// always start hidden, and the rest follow shown plus the dataset's text and preprocessing
        /// flags.
        /// </summary>
        private void AddCauseOfDeathLineColumns(RenderTreeBuilder builder, int sequence, string line, bool shown)
        {
            AddColumn(builder, sequence, "CauseOfDeathCode" + line, L("Code") + " " + line, shown);
            AddColumn(builder, sequence + 10, "CauseOfDeathURI" + line, "URI " + line, false);
            AddColumn(builder, sequence + 20, "CauseOfDeathText" + line, L("DORIS_UI_Text") + " " + line,
                shown && DbDCProvider.ContainsTextualData);
            AddColumn(builder, sequence + 30, "ProcessedCauseOfDeathCode" + line,
                L("Code") + " " + line + " (" + L("DORIS_UI_Auto") + ")", shown && DbDCProvider.DataPreprocessed);
            AddColumn(builder, sequence + 40, "ProcessedCauseOfDeathURI" + line, "URI " + line + " (auto)", false);
            AddColumn(builder, sequence + 50, "ProcessedCauseOfDeathMatchLevel" + line, L("DORIS_UI_Match") + " " + line,
                shown && DbDCProvider.DataPreprocessed);
            AddColumn(builder, sequence + 60, "ProcessedCauseOfDeathAutoCodingMessage" + line,
                L("DORIS_UI_AutoCodingMessage") + " " + line, false);
            AddColumn(builder, sequence + 70, "ProcessedCauseOfDeathEntityTitle" + line, L("DORIS_UI_ICDTitle") + " " + line, shown);
            AddColumn(builder, sequence + 80, "Interval" + line, L("DORIS_UI_Interval") + " " + line, shown);
        }

        /// <summary>
        /// Adds one column bound by property name using offsets 1 to 6 from sequence; width, header
        /// class and frozen are emitted only when given, while Visible is always set and defaults
        /// to true.
        /// </summary>
        private static void AddColumn(RenderTreeBuilder builder, int sequence, string property, string title,
            bool visible = true, string width = null, string headerCssClass = null, bool frozen = false)
        {
            builder.OpenComponent<RadzenDataGridColumn<DeathCertificateEntity>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Property", property);
            builder.AddComponentParameter(sequence + 2, "Title", title);
            builder.AddComponentParameter(sequence + 3, "Visible", visible);
            if (width != null)
            {
                builder.AddComponentParameter(sequence + 4, "Width", width);
            }
            if (headerCssClass != null)
            {
                builder.AddComponentParameter(sequence + 5, "HeaderCssClass", headerCssClass);
            }
            if (frozen)
            {
                builder.AddComponentParameter(sequence + 6, "Frozen", true);
            }
            builder.CloseComponent();
        }
    }
}
