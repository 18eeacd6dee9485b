/*
 * Protobuf and Azure Table shapes for analytics. MergedICDAPISearchAnalytics holds a server-side
 * record (members 1–15) together with the client-side selection for the same UniqueSearchId
 * (members 16–20). ICDAPISearchAnalyticsBundle wraps a list of them so they serialize as one
 * message.
 */
using Azure;
using Azure.Data.Tables;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AnalyticsCore
{
    /// <summary>
    /// Protobuf wrapper for a list of merged records. The parameterless constructor starts
    /// AllAnalytics as an empty list.
    /// </summary>
    [ProtoContract]
    public class ICDAPISearchAnalyticsBundle
    {
        /// <summary>
        /// Protobuf member numbers define the wire format, so renumbering any member here stops
        /// existing serialized data from reading back into the same properties.
        /// </summary>
        [ProtoMember(1)]
        public List<MergedICDAPISearchAnalytics> AllAnalytics { get; }

        public ICDAPISearchAnalyticsBundle()
        {
            AllAnalytics = new List<MergedICDAPISearchAnalytics>();
        }
        /// <summary>
        /// A List argument is kept as is rather than copied, so the bundle and the caller share it
        /// and later changes on either side show in both; any other sequence is materialized once
        /// with ToList.
        /// </summary>
        public ICDAPISearchAnalyticsBundle(IEnumerable<MergedICDAPISearchAnalytics> bundleSource)
        {
            //avoid re-doings
            if (bundleSource is List<MergedICDAPISearchAnalytics> asList)
            {
                AllAnalytics = asList;
                return;
            }

            AllAnalytics = bundleSource.ToList();
        }



    }

    [ProtoContract]
    public class MergedICDAPISearchAnalytics : ITableEntity
    {
        /// <summary>
        /// Members 1–15 match ICDAPISearchAnalyticsServerSide field for field, in the same order.
        /// </summary>
        [ProtoMember(1)]
        public Guid UniqueSearchId { get; set; }

        [ProtoMember(2)]
        public DateTime CreationDateTime { get; set; }

        [ProtoMember(3)]
        public string ClientIp { get; set; }

        [ProtoMember(4)]
        public string ICDAPIClientId { get; set; }

        [ProtoMember(5)]
        public string ContainerId { get; set; }

        [ProtoMember(6)]
        public string ICD11ReleaseId { get; set; }

        [ProtoMember(7)]
        public DateTime ICD11ReleaseDate { get; set; }

        [ProtoMember(8)]
        public byte APIVersion { get; set; }

        [ProtoMember(9)]
        public string SearchText { get; set; }

        [ProtoMember(10)]
        public string ChapterFiler { get; set; }

        [ProtoMember(11)]
        public string SubtreeFilter { get; set; }

        [ProtoMember(12)]
        public bool FlexiSearchUsed { get; set; }

        [ProtoMember(13)]
        public string LanguageCode { get; set; }

        [ProtoMember(14)]
        public double TimeTookInMs { get; set; }

        [ProtoMember(15)]
        public bool Found { get; set; }

        /// <summary>
        /// Members 16–20 match ICDAPISearchAnalyticsClientSide.
        /// </summary>
        [ProtoMember(16)]
        public string Code { get; set; }

        [ProtoMember(17)]
        public string URI { get; set; }

        [ProtoMember(18)]
        public string BestMatchingText { get; set; }

        [ProtoMember(19)]
        public EntityTypeEnum SelectedSearchResultEntityType { get; set; }

        [ProtoMember(20)]
        public string SourceApp { get; set; }

        /// <summary>
        /// These four ITableEntity members carry no ProtoMember, so protobuf serialization leaves
        /// them out; they serve only Azure Table storage.
        /// </summary>
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        /// <summary>
        /// Joins all twenty proto members with tabs in declaration order, without the leading
        /// record-type marker the text files use; dates and TimeTookInMs follow the current
        /// culture's formatting.
        /// </summary>
        public string AsText()
        {
            return $"{UniqueSearchId}\t{CreationDateTime}\t{ClientIp}\t{ICDAPIClientId}\t{ContainerId}\t{ICD11ReleaseId}\t{ICD11ReleaseDate}\t{APIVersion}\t{SearchText}\t{ChapterFiler}\t{SubtreeFilter}\t{FlexiSearchUsed}\t{LanguageCode}\t{TimeTookInMs}\t{Found}\t{Code}\t{URI}\t{BestMatchingText}\t{SelectedSearchResultEntityType}\t{SourceApp}";
        }
    }
}
