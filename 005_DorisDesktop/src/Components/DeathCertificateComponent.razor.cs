/*
 * Code-behind for the death certificate component: it takes the entity as a parameter and receives
 * the configuration and database provider by injection. It hands these three to a
 * DCComponentDependency.
 */
using DorisConfig;
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components;
using System.Text.Json;

namespace DorisDesktop.Components
{
    public partial class DeathCertificateComponent
    {
        [Parameter]
        public DorisLocalDb.DeathCertificateEntity TheDeathCertificateEntity { get; set; }

        [Inject]
        public IDorisConfig TheDorisConfig { get; set; }

        [Inject]
        public DorisLocalDb.DbDeathCertificateProvider DbDCProvider { get; set; }
        public DCComponentDependency TheDCComponentDependency
        {
            get
            {
                // A new instance is built on every read from the current parameter and injected
                // values, so no state carries over between reads.
                return new DCComponentDependency(TheDorisConfig, DbDCProvider, TheDeathCertificateEntity);
            }
        }
    }
}
