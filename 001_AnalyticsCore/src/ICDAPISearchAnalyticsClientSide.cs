/*
 * Client-side record of which result a caller picked for a search, tied to the server-side record
 * through the shared UniqueSearchId.
 */
using System;

namespace AnalyticsCore
{
    public class ICDAPISearchAnalyticsClientSide
    {
        public Guid UniqueSearchId { get; set; }

        public string Code { get; set; }

        public string URI { get; set; }

        public string BestMatchingText { get; set; }

        public EntityTypeEnum SelectedSearchResultEntityType { get; set; }

        public string SourceApp { get; set; }
    }
}
