using CsvHelper;
using CsvHelper.Configuration;
using DorisConfig;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Utils;
using Microsoft.EntityFrameworkCore;
using MiniExcelLibs;
using Newtonsoft.Json;
using System.Globalization;

namespace DorisLocalDb
{
    /// <summary>
    /// The open dataset of the desktop: a .dorisdb file (SQLite) of certificates. It imports JSON
    /// and CSV files into a new dataset, processes the certificates through the rule engine of the
    /// configuration, exports them, and hands the grid and the editor their entities. The counters
    /// are read by the page's progress footer while a job runs.
    /// </summary>
    public class DbDeathCertificateProvider
    {
        private readonly IDorisConfig TheDorisConfig;
        private DorisDbContext _db;
        private DorisDbInfo _info = new();

        public DbDeathCertificateProvider(IDorisConfig dorisConfig)
        {
            TheDorisConfig = dorisConfig;
        }

        public OpeningStatusEnum OpeningStatus { get; set; } = OpeningStatusEnum.notOpened;

        public ProcessingStatusEnum ProcessingStatus { get; set; } = ProcessingStatusEnum.notProcessed;

        /// <summary>File name of the open dataset with its .dorisdb extension; null while none is open.</summary>
        public string DorisDbFileName { get; private set; }

        public string DorisDbFileNameWOExtension => Path.GetFileNameWithoutExtension(DorisDbFileName);

        public string DorisDbFilePath { get; private set; }

        public DorisDbInfo DatasetInfo => _info;

        public int Count { get; private set; }

        /// <summary>Records of the file being imported, -1 while unknown.</summary>
        public int RecordsInFileBeingImported { get; private set; } = -1;

        public int LoadedCertificates { get; private set; }

        public int ProcessedCertificates => _processedCertificates;
        private int _processedCertificates;

        public int RecordsInFileBeingExported { get; private set; }

        public bool ContainsTextualData { get => _info.ContainsTextualData; set => _info.ContainsTextualData = value; }

        public bool ContainsCodedData { get => _info.ContainsCodedData; set => _info.ContainsCodedData = value; }

        public bool DataPreprocessed { get => _info.DataPreprocessed; set => _info.DataPreprocessed = value; }

        public async Task OpenDorisDb(string path, OpeningStatusEnum statusAfterOpening)
        {
            _db?.Dispose();
            _db = new DorisDbContext(path);
            await _db.Database.EnsureCreatedAsync();
            _info = await _db.Info.FirstOrDefaultAsync() ?? new DorisDbInfo();
            ProcessingStatus = _info.ProcessingStatus;
            Count = await _db.DeathCertificates.CountAsync();
            DorisDbFilePath = path;
            DorisDbFileName = Path.GetFileName(path);
            OpeningStatus = statusAfterOpening;
        }

        /// <summary>Reads a JSON array of standard certificates into the new dataset fileName.</summary>
        public async Task ImportFromJsonAsync(string path, string fileName)
        {
            RecordsInFileBeingImported = -1;
            LoadedCertificates = 0;
            var certificates = JsonConvert.DeserializeObject<List<DeathCertificateStandard>>(await File.ReadAllTextAsync(path));
            RecordsInFileBeingImported = certificates.Count;
            await ImportAsync(path, fileName,
                certificates.Select(c => ToEntity(DeathCertificateFlat.ToDeathCertificateFlat(c))));
        }

        /// <summary>Reads a CSV file (the flat certificate's columns, others kept as extra fields) into the new dataset fileName.</summary>
        public async Task ImportFromCSVAsync(string path, string separator, string fileName)
        {
            LoadedCertificates = 0;
            RecordsInFileBeingImported = Math.Max(File.ReadLines(path).Count() - 1, 0);
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                Delimiter = separator,
                MissingFieldFound = null
            };
            using var reader = File.OpenText(path);
            using var csv = new CsvReader(reader, configuration);
            csv.Read();
            csv.ReadHeader();
            var headers = DeathCertificateFlat.GetCSVHeaders(csv);
            await ImportAsync(path, fileName, ReadCsv(csv, headers));
        }

        private static IEnumerable<DeathCertificateEntity> ReadCsv(CsvReader csv, List<string> headers)
        {
            while (csv.Read())
            {
                yield return ToEntity(DeathCertificateFlat.FromCSV(csv, headers));
            }
        }

        private async Task ImportAsync(string sourcePath, string fileName, IEnumerable<DeathCertificateEntity> entities)
        {
            var dbPath = Path.Combine(TheDorisConfig.DefaultDatasetFolder, fileName + ".dorisdb");
            var info = new DorisDbInfo { ImportedFrom = sourcePath, Created = DateTime.Now };
            using (var db = new DorisDbContext(dbPath))
            {
                await db.Database.EnsureCreatedAsync();
                foreach (var chunk in entities.Chunk(500))
                {
                    foreach (var e in chunk)
                    {
                        info.ContainsTextualData |= TextFields(e).Any(t => !string.IsNullOrWhiteSpace(t));
                        info.ContainsCodedData |= CodeFields(e).Any(c => !string.IsNullOrWhiteSpace(c));
                    }
                    db.DeathCertificates.AddRange(chunk);
                    await db.SaveChangesAsync();
                    LoadedCertificates += chunk.Length;
                }
                db.Info.Add(info);
                await db.SaveChangesAsync();
            }
            await OpenDorisDb(dbPath, OpeningStatusEnum.doneOpening);
        }

        /// <summary>
        /// Codes the texts (when the dataset has any) and computes the underlying cause of every
        /// certificate that has no result yet, or of all with forceReprocess.
        /// </summary>
        public void Process(bool forceReprocess)
        {
            ProcessingStatus = ProcessingStatusEnum.beingProcessed;
            _processedCertificates = 0;
            bool preprocess = ContainsTextualData && TheDorisConfig.MmsIndex != null;
            var entities = _db.DeathCertificates.ToList()
                .Where(e => forceReprocess || string.IsNullOrEmpty(e.Timestamp) || e.Edited).ToList();
            int failed = 0;
            Parallel.ForEach(entities, e =>
            {
                try
                {
                    ProcessOne(e, preprocess);
                }
                catch (Exception ex)
                {
                    // The certificate keeps no result, so the next run takes it up again.
                    e.Errors = ex.Message;
                    Interlocked.Increment(ref failed);
                }
                Interlocked.Increment(ref _processedCertificates);
            });
            DataPreprocessed |= preprocess;
            ProcessingStatus = failed == 0 ? ProcessingStatusEnum.Processed : ProcessingStatusEnum.partiallyProcessed;
            _info.ProcessingStatus = ProcessingStatus;
            SaveInfo();
            _db.SaveChanges();
            _db.ChangeTracker.Clear();
        }

        /// <summary>Codes the texts of one certificate (when asked) and computes its underlying cause.</summary>
        private void ProcessOne(DeathCertificateEntity e, bool preprocess)
        {
            var engine = TheDorisConfig.TheDorisEngine;
            if (preprocess)
            {
                var toCode = DeathCertificateFlat.FromDeathCertificateFlat(e, engine.EngineSupport);
                TheDorisConfig.TextToCodeConverter.AddCodeUsingTextualFields(toCode, TheDorisConfig.TheLanguage, TheDorisConfig.UseFreePostcoordinationMatch);
                e.UpdateProcessedPart1andPart2(toCode);
                e.SetTextMatchHasIssuesField();
            }
            var dcs = DeathCertificateFlat.FromDeathCertificateFlat(e, engine.EngineSupport,
                readProcessedValuesIntoMain: preprocess || DataPreprocessed, includeComputed: false);
            engine.Compile(dcs);
            e.UpdateComputedDorisValues(dcs);
        }

        /// <summary>
        /// The certificates for the grid to filter, sort and page on the database. They are not
        /// tracked: the editor changes them, and only its Save (EntryEdited) writes a change.
        /// </summary>
        public IQueryable<DeathCertificateEntity> GetDeathCertificateEntities()
        {
            return _db.DeathCertificates.AsNoTracking().OrderBy(e => e.Id);
        }

        /// <summary>Marks an entity changed outside the grid's query (the editor) for the next save.</summary>
        public void EntryEdited(DeathCertificateEntity entity)
        {
            _db.Update(entity);
        }

        public async Task SaveChangesAsync()
        {
            _info.ProcessingStatus = ProcessingStatus;
            SaveInfo();
            await _db.SaveChangesAsync();
            // Nothing stays tracked after a save, so an entity saved once is written again only
            // through the next EntryEdited.
            _db.ChangeTracker.Clear();
        }

        public async Task<string> ExportToCsv(string folder, string fileName)
        {
            var path = Path.Combine(folder, fileName + ".csv");
            RecordsInFileBeingExported = 0;
            var entities = await _db.DeathCertificates.AsNoTracking().OrderBy(e => e.Id).ToListAsync();
            var extraHeaders = entities.Where(e => e.ExtraFields != null).SelectMany(e => e.ExtraFields.Keys).Distinct().ToList();
            using var writer = new StreamWriter(path);
            using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture);
            DeathCertificateFlat.WriteHeaderCSV(csv, extraHeaders);
            csv.NextRecord();
            foreach (var e in entities)
            {
                DeathCertificateFlat.WriteRowCSVNew(csv, e, extraHeaders);
                csv.NextRecord();
                RecordsInFileBeingExported++;
            }
            return path;
        }

        public async Task<string> ExportToExcel(string folder, string fileName)
        {
            var path = Path.Combine(folder, fileName + ".xlsx");
            RecordsInFileBeingExported = 0;
            var rows = (await _db.DeathCertificates.AsNoTracking().OrderBy(e => e.Id).ToListAsync())
                .Select(e => e.GetAllFields()).ToList();
            // Every row gets every column, so the sheet's header (taken from the first row) fits all.
            var columns = rows.SelectMany(r => r.Keys).Distinct().ToList();
            var sheet = rows.Select(r =>
            {
                RecordsInFileBeingExported++;
                return columns.ToDictionary(c => c, c => (object)r.GetValueOrDefault(c));
            });
            await MiniExcel.SaveAsAsync(path, sheet);
            return path;
        }

        public string ExportToJson(string folder, string fileName)
        {
            var path = Path.Combine(folder, fileName + ".json");
            RecordsInFileBeingExported = 0;
            var standards = _db.DeathCertificates.AsNoTracking().OrderBy(e => e.Id).AsEnumerable().Select(e =>
            {
                RecordsInFileBeingExported++;
                return DeathCertificateFlat.FromDeathCertificateFlat(e, TheDorisConfig.TheDorisEngine?.EngineSupport);
            }).ToList();
            File.WriteAllText(path, JsonConvert.SerializeObject(standards, Formatting.Indented));
            return path;
        }

        /// <summary>ANACOD: deaths by computed underlying cause, sex and age group (rejected or uncoded as MH2Y).</summary>
        public string ExportToAnacod(string folder, string fileName)
        {
            var path = Path.Combine(folder, fileName + ".csv");
            RecordsInFileBeingExported = 0;
            Anacod3.Init();
            foreach (var e in _db.DeathCertificates.AsNoTracking().AsEnumerable())
            {
                var dcs = DeathCertificateFlat.FromDeathCertificateFlat(e, TheDorisConfig.TheDorisEngine?.EngineSupport);
                var code = !string.IsNullOrEmpty(e.UnderlyingCauseOfDeathComputed) && dcs.UCComputed.Reject != true
                    ? e.UnderlyingCauseOfDeathComputed
                    : "MH2Y";
                Anacod3.AddRecord(code, dcs.AdministrativeData.Sex, dcs.AdministrativeData.GetComputedAge());
                RecordsInFileBeingExported++;
            }
            Anacod3.ToCsv(path, ",");
            return path;
        }

        private void SaveInfo()
        {
            if (_info.Id == 0)
            {
                _db.Info.Add(_info);
            }
            else
            {
                _db.Info.Update(_info);
            }
        }

        private static DeathCertificateEntity ToEntity(DeathCertificateFlat flat)
        {
            var entity = new DeathCertificateEntity();
            foreach (var p in typeof(DeathCertificateFlat).GetProperties().Where(p => p.CanWrite))
            {
                p.SetValue(entity, p.GetValue(flat));
            }
            return entity;
        }

        private static IEnumerable<string> TextFields(DeathCertificateFlat e) =>
            [e.CauseOfDeathTextA, e.CauseOfDeathTextB, e.CauseOfDeathTextC, e.CauseOfDeathTextD, e.CauseOfDeathTextE, e.CauseOfDeathTextPart2];

        private static IEnumerable<string> CodeFields(DeathCertificateFlat e) =>
            [e.CauseOfDeathCodeA, e.CauseOfDeathCodeB, e.CauseOfDeathCodeC, e.CauseOfDeathCodeD, e.CauseOfDeathCodeE, e.CauseOfDeathCodePart2];
    }
}
