/*
 * Hosted background service that uploads finished analytics text files to Azure Blob storage every
 * hour and then deletes them locally. It requires the TextFileAnalyticsProcessor: it skips that
 * processor's CurrentFileName while scanning the folder, and on shutdown it flushes, disposes and
 * uploads that file. The container comes from a SAS URI in configuration, read again for each
 * upload. Nothing runs when "saveAnalytics" is false or no URI is configured.
 */
using Azure.Storage.Blobs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AnalyticsCore
{
    public class TextAnalyticsCloudPusher : BackgroundService
    {
        private const int RUN_EVERY_N_HOUR = 1;

        private readonly ILogger _logger;
        IConfiguration _configuration;
        static public object CloudConfigurationManager { get; private set; }
        TextFileAnalyticsProcessor _analyticsProcessor;
        FileInfo _analyticsFnFileInfo;

        public TextAnalyticsCloudPusher(IConfiguration configuration, ILogger<TextAnalyticsCloudPusher> logger,
                                        IHostEnvironment theEnv,
                                        IAnalyticsProcessor analyticsProcessor)
        {
            _configuration = configuration;
            // Folder plus identifier, with "~" replaced by the content root; the directory and
            // name of this FileInfo drive the file scan in DoWork.
            var file = new FileInfo(_configuration.GetValue<string>("analyticsFolderName").Replace("~", theEnv.ContentRootPath)
                + "/" + _configuration.GetValue<string>("analyticsSourceIdentifier"));
            _analyticsFnFileInfo = file;

            // Any other processor type fails construction, since CurrentFileName, FlushTheFile and
            // Dispose come from the text-file implementation.
            if (analyticsProcessor is TextFileAnalyticsProcessor textAnalyticsProcessor)
            {
                _analyticsProcessor = textAnalyticsProcessor;
            }
            else
            {
                throw new Exception("TextAnalyticsCoudPusher only works with TextFileAnalyticsProcessor");
            }

            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            var storageUri = GetStoreageUri();
            if (!_configuration.GetValue<bool>("saveAnalytics"))
            {
                _logger.LogInformation("analytics saving is off. So analytics collection will not run");
                return;
            }
            else if (storageUri == null)
            {
                _logger.LogError("storage uri or ENSA is not provided. So analytics collection will not run");
                return;
            }

            _logger.LogInformation("TextAnalyticsCloudPusher timed Background Service is starting.");

            // Each cycle pushes first and then waits an hour, so leftover files go out right at
            // startup; cancelling during the delay ends the loop with a TaskCanceledException from
            // Task.Delay.
            while (!cancellationToken.IsCancellationRequested)
            {
                await DoWork();

                await Task.Delay(TimeSpan.FromHours(RUN_EVERY_N_HOUR), cancellationToken);
            }
        }

        private async Task DoWork()
        {
            try
            {
                _logger.LogInformation("TextAnalyticsCloudPusher timed Background Service is working.");
                // The query is deferred, so Any, each Count and the foreach in PushFiles all
                // rescan the directory, and files removed by ClearOldFiles never reach the upload
                // loop. The pattern is the name, any text, then the extension; the file still
                // being written is excluded by string comparison with CurrentFileName.
                var fileNames = Directory
                     .EnumerateFiles(_analyticsFnFileInfo.DirectoryName, _analyticsFnFileInfo.Name + "*" + _analyticsFnFileInfo.Extension)
                     .Where(s => s != _analyticsProcessor.CurrentFileName);

                if (fileNames.Any())
                {
                    await PushFiles(fileNames);
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in a cycle is logged and swallowed, so the loop tries again
                // next hour.
                _logger.LogError(ex, "Exception occurred at Text Analytics cloud pusher");
            }
        }


        private async Task PushFiles(IEnumerable<string> fileNames)
        {
            this._logger.LogInformation($"There are {fileNames.Count()}  files to be pushed");

            var fileCount = fileNames.Count();

            // Example: with 401 finished files, any created more than 365 days ago are deleted
            // before uploading; with 400 or fewer, nothing is deleted whatever its age.
            if (fileCount > 400)
            {
                this._logger.LogInformation("There are more than 400 files. Will clean the old files");
                this.ClearOldFiles(fileNames);
            }

            foreach (var file in fileNames)
            {
                var fi = new FileInfo(file);

                // skip files that has 0 bytes or smaller than 50 bytes.
                // because: unfinished files that has no data inside should not be pushed
                if (fi.Length > 50)
                {
                    await PushFileSimple(file);
                }
            }
        }

        /// <summary>
        /// Deletes each listed file created over 365 days ago; a failed delete is logged and the
        /// loop goes on to the next file.
        /// </summary>
        private void ClearOldFiles(IEnumerable<string> fileNames)
        {
            try
            {
                foreach (var file in fileNames)
                {
                    var fi = new FileInfo(file);

                    if ((DateTime.Now - fi.CreationTime).TotalDays > 365)//delete if the file is older than 365 days
                    {
                        try
                        {
                            File.Delete(file);
                            _logger.LogInformation("Deleted file " + file);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Exception during deletion of old analytics file");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception during deletion of old analytics files..");
            }
        }

        /// <summary>
        /// Uses "analyticsAzureBlobSASURI" as given; otherwise takes "ENSA", drops its first two
        /// and last two characters, appends "==" and Base64-decodes the rest as UTF-8. Returns null
        /// only when both keys are missing; a malformed value throws from Convert or the Uri
        /// constructor.
        /// </summary>
        public Uri GetStoreageUri()
        {
            string blobSasUrl = _configuration.GetValue<string>("analyticsAzureBlobSASURI");

            if (blobSasUrl == null)
            {
                blobSasUrl = _configuration.GetValue<string>("ENSA");
                if (blobSasUrl == null)
                {
                    _logger.LogError("could not receive azure blob storage access token");
                    return null;
                }

                blobSasUrl = blobSasUrl.Substring(2, blobSasUrl.Length - 4) + "==";

                byte[] data = Convert.FromBase64String(blobSasUrl);
                blobSasUrl = Encoding.UTF8.GetString(data);
            }

            var storageUri = new Uri(blobSasUrl);

            return storageUri;
        }


        /// <summary>
        /// Uploads under the file's own name with overwrite. The local copy is deleted only after
        /// the upload succeeds, so on failure the file stays and the next cycle picks it up again.
        /// </summary>
        private async Task PushFileSimple(string file)
        {
            var storageUri = GetStoreageUri();
            if (storageUri == null)
            {
                _logger.LogError("Skipping analytics logging because we don't have a proper storage URI");
                return;
            }
            var container = new BlobContainerClient(storageUri);

            var fi = new FileInfo(file);
            try
            {
                await container.GetBlobClient(fi.Name).UploadAsync(file, overwrite: true);
                _logger.LogInformation("File pushed to blob storage " + fi.Name);
                File.Delete(file);
                _logger.LogInformation("File deleted from local " + fi.Name);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occurred saving blob");
            }
        }


        /// <summary>
        /// Captures the name before disposing, flushes so buffered records count toward the 50-byte
        /// check, and closes the writer so the file can be uploaded and deleted.
        /// </summary>
        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Timed Background Service is stopping.");

            var file = _analyticsProcessor.CurrentFileName;
            _analyticsProcessor.FlushTheFile();
            _analyticsProcessor.Dispose();

            _logger.LogInformation("Pushing the current file.");
            //last upload..
            var fi = new FileInfo(file);

            // skip files that has 0 bytes or smaller than 50 bytes.
            if (fi.Length > 50)
            {
                await PushFileSimple(file);
            }
        }

        public override void Dispose()
        {
            this._analyticsProcessor.Dispose();
        }
    }
}
