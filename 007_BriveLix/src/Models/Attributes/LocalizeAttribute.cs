/*
 * Describes a value by looking up its resource name through LocalizeHelper each time Description
 * is read, instead of storing fixed text.
 */
using System.ComponentModel;

namespace BriveLix.Models.Attributes
{
    public class LocalizeAttribute : DescriptionAttribute
    {
        /// <summary>
        /// This constructor leaves resourceName null.
        /// </summary>
        public LocalizeAttribute()
        {
        }

        public LocalizeAttribute(string resourceName)
        {
            this.resourceName = resourceName;
        }

        public virtual string resourceName { get; }

        public override string Description
        {
            get
            {
                return LocalizeHelper.GetLocalizedValue<string>(resourceName);
            }
        }
        
    }
}
