/*
 * Adds a ToFriendlyString extension on GlobalOperation that builds a sentence naming the operation
 * and saying whether it is satisfied, based on the result flag.
 */
namespace DorisRuleEngine
{
    public static class ToStringExtensions
    {        
        public static string ToFriendlyString(this GlobalOperation me, bool result)
        {
            if (result)
            {
                return "The global condition " + me.ToString() + " is satisfied.";
            } else
            {
                return "The global condition " + me.ToString() + " is not satisfied";
            }            
        }                      
    }

    
}
