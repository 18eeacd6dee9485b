using CsvHelper.TypeConversion;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.DeathCertificate.Doris;
using CsvHelper.Configuration;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    public class MessageStructureMap : ClassMap<MessageStructure>
    {
        public MessageStructureMap()
        {
            // Columns are read by position: 0 is the code, 1 is the message.
            Map(m => m.Code).Index(0); //When index is specified for one member then it must be specified for them all.
            Map(m => m.Message).Index(1);
            // The third column is optional; a row without it gets an empty Id instead of failing.
            Map(m => m.Id).Convert(args => 
            {
                string value;
                return args.Row.TryGetField(2, out value) ? value : string.Empty;
            });
        }
    }
}
