/*
 * Code-behind for an ICD version chooser. ChangeVersion hands the chosen version to the
 * configuration and records that a change happened, and L localizes interface text.
 */
using DorisConfig;
using Microsoft.AspNetCore.Components;
using OCT.Base;
using System.Text.Json;

namespace DorisDesktop.Components
{
    public partial class ICDVersionChange
    {
        [Inject]
        private IDorisConfig TheDorisConfig { get; set; }

        [Parameter]
        public EventCallback<Language> OnICDVersionSelected { get; set; }
      
        public string SelectedVersion { get; set; }
        public bool VersionChanged { get; set; }

        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        public void ChangeVersion(string version)
        {
            TheDorisConfig.ChangeICDVersion(version);
            // Set only after ChangeICDVersion returns, so an exception leaves it unchanged;
            // nothing here resets it to false.
            VersionChanged = true;
        }
    }
}
