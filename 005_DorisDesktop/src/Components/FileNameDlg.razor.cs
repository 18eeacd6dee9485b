/*
 * Code-behind for a file name dialog run through Radzen's DialogService. OK closes the dialog with
 * the current FileName and Cancel closes it with null, so the caller can tell a cancel apart from
 * a result. L localizes text through the configured language resource.
 */
using DorisConfig;
using Microsoft.AspNetCore.Components;
using Radzen;
using Microsoft.AspNetCore.Components.Web;

namespace DorisDesktop.Components
{
    public partial class FileNameDlg
    {
        [Inject]
        private IDorisConfig TheDorisConfig { get; set; }
        [Inject]
        private DialogService TheDialogService { get; set; }

        [Parameter]
        public string Extension { get; set; }

        [Parameter]
        public string Folder { get; set; }

        /// <summary>
        /// Whatever this holds when OK runs is returned to the caller, including an empty string.
        /// </summary>
        [Parameter]
        public string FileName { get; set; }

        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        public void OK()
        {
            TheDialogService.Close(FileName);
        }
        public void Cancel()
        {
            TheDialogService.Close(null);
        }
    }
}
