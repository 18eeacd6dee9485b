/*
 * Kind of search result entity the caller selected, carried in client-side records.
 */
namespace AnalyticsCore
{
    public enum EntityTypeEnum
    {
        Real,
        UnderShoreLine,
        PostCoordinationCombination
    }
}
