#region ================  +++ BASE +++  ================
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DorisRuleEngine
{
    /// <summary>
    /// Rule engine model
    /// </summary>
    public static class RuleSetHelper
    {
        /// <summary>
        /// Validate an array of rule sets, calling <see cref="RuleSet.Validate"/> on every rule set.
        /// </summary>
        /// <param name="ruleSetList">Rule set array to validate.</param>
        public static void Validate(this RuleSet[] ruleSetList)
        {
            foreach (RuleSet rS in ruleSetList)
            {
                rS.Validate();
            }
        }
    }
#endregion
}
