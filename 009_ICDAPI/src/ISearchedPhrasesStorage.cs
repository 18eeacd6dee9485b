/*
 * Contract for asynchronously logging a search phrase with its version, language, timing, outcome
 * and session.
 */
using System.Threading.Tasks;

namespace ICDAPI
{
    public interface ISearchedPhrasesStorage
    {
        Task AsyncPutToSearchPhrasesStorage(string version, string language, string text, double timeTookInMs, bool isFound, string sessId);
    }
}
