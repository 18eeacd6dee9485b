/*
 * Writes one server-side search record and one client record through TextFileAnalyticsProcessor
 * into a temporary folder. Each line is then parsed back with the processor's static readers and
 * compared field by field. A second test feeds the readers malformed lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyticsCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

public class AnalyticsCoreTests
{
    [Fact]
    public void RecordsWrittenToTheTextFileReadBackThroughTheParsers()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var conf = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["analyticsFolderName"] = folder,
            ["analyticsSourceIdentifier"] = "test",
        }).Build();
        // The filter with a CR LF pair and the release date of unspecified kind test how the
        // writer keeps a record on one line and how dates come back.
        var server = new ICDAPISearchAnalyticsServerSide
        {
            UniqueSearchId = Guid.NewGuid(),
            CreationDateTime = new DateTime(2024, 5, 1, 9, 30, 0, DateTimeKind.Utc),
            ClientIp = "127.0.0.1",
            ICDAPIClientId = "client",
            ContainerId = "c1",
            ICD11ReleaseId = "2024-01",
            ICD11ReleaseDate = new DateTime(2024, 1, 21),
            APIVersion = 2,
            SearchText = "cholera",
            ChapterFiler = "01",
            SubtreeFilter = "line\r\nbreak",
            FlexiSearchUsed = true,
            LanguageCode = "en",
            TimeTookInMs = 12.5,
            Found = true,
        };
        var client = new ICDAPISearchAnalyticsClientSide
        {
            UniqueSearchId = server.UniqueSearchId,
            Code = "1A00",
            URI = "http://id.who.int/icd/entity/257068234",
            BestMatchingText = "Cholera",
            SelectedSearchResultEntityType = Enum.GetValues<EntityTypeEnum>().Last(),
            SourceApp = "ct",
        };

        // Afternoon in the local zone, where a 12-hour clock would show in the file name.
        int offset = 15 - DateTime.UtcNow.Hour;
        // Etc/GMT signs run opposite to UTC offsets, so Etc/GMT-5 is UTC+5. At 10:00 UTC the
        // offset 5 gives 15:00 local, and at 20:00 UTC the offset -5 gives Etc/GMT+5 and also
        // 15:00. At 00:00 UTC the offset 15 has no zone, so Etc/GMT+9 gives 15:00 of the previous
        // day.
        Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 14 ? "+9" : offset > 0 ? "-" + offset : "+" + -offset));
        // Drops the cached zone data, so DateTime.Now and TimeZoneInfo.Local read the new TZ.
        TimeZoneInfo.ClearCachedData();
        string file;
        var opened = DateTime.Now;
        using (var processor = new TextFileAnalyticsProcessor(conf, NullLogger<TextFileAnalyticsProcessor>.Instance))
        {
            processor.ProcessServersideAnalytics(server);
            processor.ProcessClientsideAnalytics(client);
            file = processor.CurrentFileName;
        }

        // The last 15 characters of the name give the opening minute; the minute after is accepted
        // too, in case the clock turns while the file is being opened.
        Assert.Contains(Path.GetFileNameWithoutExtension(file)[^15..], new[] { opened, opened.AddMinutes(1) }.Select(t => t.ToString("yyyy-MM-dd-HHmm")));
        var lines = File.ReadAllLines(file);
        Assert.Equal(2, lines.Length);
        // A server line is not a client record, so the client reader gives null for it.
        Assert.Null(TextFileAnalyticsProcessor.CreateClientsideAnalyticsFromTextFileRecord(lines[0]));
        var readServer = TextFileAnalyticsProcessor.CreateServersideAnalyticsFromTextFileRecord(lines[0]);
        Assert.Equal(server.UniqueSearchId, readServer.UniqueSearchId);
        Assert.Equal(server.CreationDateTime, readServer.CreationDateTime);
        // DateTime equality ignores Kind, so the kind is compared separately: a release date
        // written without a kind reads back as UTC.
        Assert.Equal((server.ICD11ReleaseDate, DateTimeKind.Utc), (readServer.ICD11ReleaseDate, readServer.ICD11ReleaseDate.Kind));
        // The CR LF inside the filter is removed on writing, which is why the file has exactly two
        // lines.
        Assert.Equal("linebreak", readServer.SubtreeFilter);
        Assert.Equal(("cholera", (byte)2, 12.5, true, true), (readServer.SearchText, readServer.APIVersion, readServer.TimeTookInMs, readServer.FlexiSearchUsed, readServer.Found));

        var readClient = TextFileAnalyticsProcessor.CreateClientsideAnalyticsFromTextFileRecord(lines[1]);
        Assert.Equal((client.Code, client.URI, client.SelectedSearchResultEntityType, client.SourceApp),
            (readClient.Code, readClient.URI, readClient.SelectedSearchResultEntityType, readClient.SourceApp));
        Environment.SetEnvironmentVariable("TZ", null);
        TimeZoneInfo.ClearCachedData();
    }

    [Fact]
    public void AMalformedRecordIsSkipped()
    {
        Assert.Null(TextFileAnalyticsProcessor.CreateServersideAnalyticsFromTextFileRecord("1\tnot-a-guid"));
        // A record whose GUID field does not parse and one with an entity type name outside
        // EntityTypeEnum both give null instead of throwing.
        Assert.Null(TextFileAnalyticsProcessor.CreateClientsideAnalyticsFromTextFileRecord("2\t" + Guid.NewGuid() + "\tX\tu\tt\tNoSuchType\tapp"));
    }
}
