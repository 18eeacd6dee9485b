/*
 * Server-side record of one search request: caller, release, filters, timing and whether anything
 * was found. TextFileAnalyticsProcessor writes these fields in declaration order after a leading
 * "1" and parses them back in the same order.
 */
using System;

namespace AnalyticsCore
{
    public class ICDAPISearchAnalyticsServerSide
    {
        public Guid UniqueSearchId { get; set; }

        public DateTime CreationDateTime { get; set; }

        public string ClientIp { get; set; }

        public string ICDAPIClientId { get; set; }

        public string ContainerId { get; set; }

        public string ICD11ReleaseId { get; set; }

        public DateTime ICD11ReleaseDate { get; set; }

        public byte APIVersion { get; set; }

        public string SearchText { get; set; }

        public string ChapterFiler { get; set; }

        public string SubtreeFilter { get; set; }

        public bool FlexiSearchUsed { get; set; }

        public string LanguageCode { get; set; }

        public double TimeTookInMs { get; set; }

        public bool Found { get; set; }
    }
}
