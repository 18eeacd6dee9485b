/*
 * Appends analytics records to a local tab-separated text file and parses such lines back.
 * Server-side records start with "1" and client-side ones with "2", one record per line. Both are
 * written under a shared lock into a buffered StreamWriter that is flushed every tenth record. A
 * server-side record arriving more than an hour after the file was opened rotates to a new file,
 * and TextAnalyticsCloudPusher uploads files no longer in use. The static parse methods undo the
 * two writers field by field, returning null for the other record type or for an unreadable line.
 */
using AnalyticsCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace AnalyticsCore
{
    public class TextFileAnalyticsProcessor : IAnalyticsProcessor, IDisposable
    {
        private const int FLUSH_EVERY_N_RECORD = 10;
        private const int CHANGE_FILE_EVERY_N_HOUR = 1;
        /// <summary>
        /// Opened, written, flushed, closed and replaced only while fileLock is held.
        /// </summary>
        StreamWriter analyticsStream;
        /// <summary>
        /// Shared by both record kinds and used only to pace flushes.
        /// </summary>
        uint _recordsProcessed = 0;
        /// <summary>
        /// Set to DateTime.Now whenever PrepareFile opens a file; ProcessServersideAnalytics
        /// measures file age from it.
        /// </summary>
        DateTime fileCreationDate = DateTime.MinValue;
        string _currentFileName;
        string _analyticsFileNameHeader;
        ILogger<TextFileAnalyticsProcessor> _logger;
        object fileLock = new object();
        /// <summary>
        /// Eight characters of a new Guid, fixed per process by the static constructor, so
        /// processes writing into one folder get distinct file names.
        /// </summary>
        private static string randomInstanceName;

        public bool AsyncImplementation
        {
            get
            {
                return false;
            }
        }

        public string CurrentFileName
        {
            get
            {
                return _currentFileName;
            }
        }

        public string AnalyticsFileNameHeader
        {
            get
            {
                return _analyticsFileNameHeader;
            }
        }
        static TextFileAnalyticsProcessor()
        {
            randomInstanceName = Guid.NewGuid().ToString().Substring(0, 8);
        }

        /// <summary>
        /// The header joins folder and identifier with "/" as given, without "~" substitution. A
        /// failure opening the first file is only logged, leaving analyticsStream null, so later
        /// writes fail inside their own try blocks and are logged there.
        /// </summary>
        public TextFileAnalyticsProcessor(IConfiguration conf, ILogger<TextFileAnalyticsProcessor> logger)
        {
            _analyticsFileNameHeader = conf.GetValue<string>("analyticsFolderName") + @"/" + conf.GetValue<string>("analyticsSourceIdentifier");
            _logger = logger;
            try
            {
                lock (fileLock)
                {
                    PrepareFile(_analyticsFileNameHeader);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception occurred while preparing the analytics file");
            }
        }
        /// <summary>
        /// Name shape: "&lt;full path of header&gt;_&lt;8 chars&gt;_&lt;yyyy-MM-dd-HHmm&gt;.txt".
        /// The writer appends in UTF-8, so reopening a name within the same minute continues that
        /// file. With AutoFlush off, data reaches disk only on Flush or Close.
        /// </summary>
        private void PrepareFile(string analyticsFileNameHeader)
        {
            var fileInfo = new FileInfo(analyticsFileNameHeader);
            fileCreationDate = DateTime.Now;
            var fileName = fileInfo.FullName + "_" + randomInstanceName + "_" + fileCreationDate.ToString("yyyy-MM-dd-HHmm") + ".txt";
            analyticsStream = new StreamWriter(fileName, true, Encoding.UTF8);
            analyticsStream.AutoFlush = false;
            _currentFileName = fileName;
            _logger.LogInformation("Prepared text analytics file:" + fileName);
        }
        /// <summary>
        /// Close and reopen happen under one lock hold, so no write lands between them; errors are
        /// logged, not rethrown.
        /// </summary>
        public void ChangeFile()
        {
            try
            {
                lock (fileLock)
                {
                    analyticsStream.Close();
                    analyticsStream.Dispose();
                    _logger.LogInformation("analytics file is retired:" + _currentFileName);
                    PrepareFile(_analyticsFileNameHeader);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception occurred in Change file");
            }
        }
        public void ProcessServersideAnalytics(ICDAPISearchAnalyticsServerSide serversideAnalytics)
        {
            // Age is checked only here and before locking, so client-side records never rotate the
            // file. Example: a file opened at 10:00 is replaced by the first server-side record
            // after 11:00, since TotalHours must exceed 1.
            bool fileChangeNeeded = (DateTime.Now - fileCreationDate).TotalHours > CHANGE_FILE_EVERY_N_HOUR;
            if (fileChangeNeeded)
            {
                ChangeFile();
            }

            // CR and LF are stripped from SubtreeFilter because a line break would split the
            // record across lines; other text fields are written unchanged.
            if (serversideAnalytics?.SubtreeFilter != null)
            {
                serversideAnalytics.SubtreeFilter = serversideAnalytics.SubtreeFilter.Replace("\r", "").Replace("\n", "");
            }

            try
            {
                lock (fileLock)
                {
                    analyticsStream.Write("1");
                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.UniqueSearchId);

                    analyticsStream.Write('\t');
                    // Written in UTC with the invariant culture so the parser's DateTime.Parse
                    // with InvariantCulture can read it back.
                    analyticsStream.Write(serversideAnalytics.CreationDateTime.ToUniversalTime().ToString(CultureInfo.InvariantCulture));

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.ClientIp);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.ICDAPIClientId);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.ContainerId);
                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.ICD11ReleaseId);

                    analyticsStream.Write('\t');
                    // Goes out as yyyy-MM-dd, the first pattern the parser tries.
                    analyticsStream.Write(serversideAnalytics.ICD11ReleaseDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.APIVersion);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.SearchText);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.ChapterFiler);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.SubtreeFilter);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.FlexiSearchUsed);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.LanguageCode);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(serversideAnalytics.TimeTookInMs);

                    analyticsStream.Write('\t');
                    analyticsStream.WriteLine(serversideAnalytics.Found);

                    // The counter is tested before it is incremented, so flushes fall on the 1st,
                    // 11th, 21st record overall, counting both kinds; up to nine records can wait
                    // in the buffer until the next flush, FlushTheFile or Dispose.
                    if (_recordsProcessed % FLUSH_EVERY_N_RECORD == 0)
                    {
                        analyticsStream.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception occurred in writing to analytics stream");
            }

            // Incremented even when the write failed, so failed records still advance the flush
            // cadence.
            _recordsProcessed++;
        }

        public void ProcessClientsideAnalytics(ICDAPISearchAnalyticsClientSide clientsideAnalytics)
        {
            try
            {
                lock (fileLock)
                {
                    // Six tab-separated fields follow the "2"; the enum is written as its name,
                    // which Enum.Parse reads back.
                    analyticsStream.Write("2");
                    analyticsStream.Write('\t');
                    analyticsStream.Write(clientsideAnalytics.UniqueSearchId);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(clientsideAnalytics.Code);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(clientsideAnalytics.URI);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(clientsideAnalytics.BestMatchingText);

                    analyticsStream.Write('\t');
                    analyticsStream.Write(clientsideAnalytics.SelectedSearchResultEntityType);

                    analyticsStream.Write('\t');
                    analyticsStream.WriteLine(clientsideAnalytics.SourceApp);

                    if (_recordsProcessed % FLUSH_EVERY_N_RECORD == 0)
                    {
                        analyticsStream.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception occurred in writing to analytics stream");

            }

            _recordsProcessed++;
        }

        /// <summary>
        /// Returns null for a line not starting with "1", or when a field fails to convert or fewer
        /// than 16 fields exist; Split runs before the try, so a null line throws instead.
        /// </summary>
        public static ICDAPISearchAnalyticsServerSide CreateServersideAnalyticsFromTextFileRecord(string line)
        {
            string[] fields = line.Split('\t');
            if (fields[0] != "1")
            {
                return null;
            }

            ICDAPISearchAnalyticsServerSide ret = new ICDAPISearchAnalyticsServerSide();
            try
            {
                ret.UniqueSearchId = Guid.Parse(fields[1]);
                ret.CreationDateTime = DateTime.Parse(fields[2], CultureInfo.InvariantCulture);
                ret.ClientIp = fields[3];
                ret.ICDAPIClientId = fields[4];
                ret.ContainerId = fields[5];
                ret.ICD11ReleaseId = fields[6];
                // Tries yyyy-MM-dd, then M/d/yyyy, then d/M/yyyy h:mm:ss tt, all as UTC; if none
                // fits, the date becomes DateTime.MinValue rather than dropping the record.
                if (!DateTime.TryParseExact(fields[7], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var icdReleaseParsed))
                {
                    if (!(DateTime.TryParseExact(fields[7], "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out icdReleaseParsed)))
                    {
                        if (!DateTime.TryParseExact(fields[7], "d/M/yyyy h:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out icdReleaseParsed))
                        {
                            icdReleaseParsed = DateTime.MinValue;
                        }
                    }
                }
                ret.ICD11ReleaseDate = icdReleaseParsed;
                // Non-numeric text or values above 255 throw here, which makes the whole record
                // null.
                ret.APIVersion = Convert.ToByte(fields[8]);
                ret.SearchText = fields[9];
                ret.ChapterFiler = fields[10];
                ret.SubtreeFilter = fields[11];
                // An empty field reads as false; anything else must be "True" or "False" in any
                // case, or the record is dropped.
                if (string.IsNullOrEmpty(fields[12]))
                {
                    ret.FlexiSearchUsed = false;
                }
                else
                {
                    ret.FlexiSearchUsed = Convert.ToBoolean(fields[12]);
                }
                ret.LanguageCode = fields[13];
                ret.TimeTookInMs = Convert.ToDouble(fields[14]);
                ret.Found = Convert.ToBoolean(fields[15]);

                return ret;
            }
            catch (Exception)
            {
                //some error in reading..
                return null;
            }
        }

        /// <summary>
        /// Same contract for "2" lines: at least 7 fields and an entity type that Enum.Parse
        /// accepts, otherwise null.
        /// </summary>
        public static ICDAPISearchAnalyticsClientSide CreateClientsideAnalyticsFromTextFileRecord(string line)
        {
            string[] fields = line.Split('\t');
            if (fields[0] != "2")
            {
                return null;
            }

            ICDAPISearchAnalyticsClientSide ret = new ICDAPISearchAnalyticsClientSide();
            try
            {
                ret.UniqueSearchId = Guid.Parse(fields[1]);
                ret.Code = fields[2];
                ret.URI = fields[3];
                ret.BestMatchingText = fields[4];
                ret.SelectedSearchResultEntityType = (EntityTypeEnum)Enum.Parse(typeof(EntityTypeEnum), fields[5]);
                ret.SourceApp = fields[6];

                return ret;
            }
            catch (Exception)
            {
                //some error in reading..
                return null;
            }
        }

        /// <summary>
        /// TextAnalyticsCloudPusher.StopAsync calls this before it measures and uploads the current
        /// file.
        /// </summary>
        public void FlushTheFile()
        {
            try
            {
                lock (fileLock)
                {
                    analyticsStream.Flush();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception occurred in flushing the file");
            }
        }

        /// <summary>
        /// Unsupported; AsyncImplementation is false, so callers use the synchronous methods.
        /// </summary>
        public Task ProcessServersideAnalyticsAsync(ICDAPISearchAnalyticsServerSide serversideAnalytics)
        {
            throw new NotSupportedException();
        }

        public Task ProcessClientsideAnalyticsAsync(ICDAPISearchAnalyticsClientSide clientsideAnalytics)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Any write after this hits a closed writer, and the write methods' catch blocks log the
        /// resulting exception.
        /// </summary>
        public void Dispose()
        {
            try
            {
                lock (fileLock)
                {
                    analyticsStream.Close();
                    analyticsStream.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception occurred in closing analytics file");
            }
        }
    }
}
