/*
 * Gives entity content configuration a list of names to include, under an empty base.
 */
namespace ICDAPI.Models
{
    public abstract class ContentConfiguration
    {

    }

    public class EntityContentConfiguration : ContentConfiguration
    {
        public string[] Include { get; set; }
    }
}
