/*
 * Renders the language settings page: one table row per language the config knows for UI, released
 * ICD or prerelease ICD use, with a button and support marks for each. Clicking a non-current
 * language runs ChangeLanguage, which sets LanguageChanging to true so the next render shows a
 * loading image, then asks the config to switch. When the config raises OnLanguageInitialized, the
 * handler sets the flag to false and re-renders with a completion message. While a database file
 * is open, the page shows only a notice instead of the table. Pressing Alt+r inside the page
 * refreshes the translation files after a confirmation dialog.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using DorisConfig;
using OCT.Base;
using Microsoft.AspNetCore.Components.Web;
using OCT;
using DorisLocalDb;

namespace DorisDesktop.Components
{
    public class LanguageChange : ComponentBase
    {

        [Parameter] public EventCallback<Language> OnLanguageSelected { get; set; }

        [Inject] private IDorisConfig TheDorisConfig { get; set; }

        [Inject] private DialogService TheDialogService { get; set; }

        /// <summary>
        /// Its DorisDbFileName decides the layout: a non-null name replaces the whole table with a
        /// notice.
        /// </summary>
        [Inject] public DbDeathCertificateProvider DbDCProvider { get; set; }

        /// <summary>
        /// Language from the last button click; ChangeLanguage passes it to the config.
        /// </summary>
        public Language SelectedLanguage { get; set; }

        /// <summary>
        /// Three states: null before any change in this component, true while a change runs (the
        /// loading image is shown), and false once the config reports the language initialized (the
        /// completion text is shown).
        /// </summary>
        public bool? LanguageChanging { get; set; } = null;

        protected override void OnInitialized()
        {
            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, which is required if
            // the event is raised from another thread; the handler is attached once per component
            // instance.
            TheDorisConfig.OnLanguageInitialized += delegate{LanguageChanging = false; InvokeAsync(()=>StateHasChanged());};
        }

        /// <summary>
        /// Same lookup as in About: a resource key is translated for the config's current language
        /// on every render.
        /// </summary>
        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        /// <summary>
        /// The first render shows the loading image, and the 500 ms wait lets that render reach the
        /// screen before the config switch starts. The flag returns to false only through the
        /// OnLanguageInitialized handler, not in this method.
        /// </summary>
        public async Task ChangeLanguage(Language language)
        {
            LanguageChanging = true;
            SelectedLanguage = language;
            await InvokeAsync(() => StateHasChanged());
            await Task.Delay(500);
            TheDorisConfig.ChangeLanguage(SelectedLanguage);
        }

        /// <summary>
        /// Only Alt with a lowercase r triggers the refresh; with Shift or Caps Lock the DOM Key
        /// value is "R" and nothing happens.
        /// </summary>
        private async Task KeyDown(KeyboardEventArgs args)
        {
            if (args.AltKey && args.Key == "r")
            {
                var result = await TheDialogService!.Confirm(L("Are you sure you want to update the translation files?"), "", new ConfirmOptions() { OkButtonText = L("DORIS_UI_OK"), CancelButtonText = L("DORIS_UI_Cancel") });
                // Confirm yields a nullable bool; comparing with true treats a dialog closed
                // without a choice as a cancel.
                if (result == true)
                {

                    // Any exception from the refresh is caught and shown in an alert, and the
                    // return keeps the success message from appearing.
                    try
                    {
                        await TheDorisConfig.RefreshLanguageResources();

                    }
                    catch
                    {
                        await TheDialogService.Alert(L("Error updating translation files"), "", new AlertOptions() { OkButtonText = L("DORIS_UI_OK") });
                        return;
                    }
                    // Reached only when the refresh finished without an exception; the new files
                    // are not applied until the application restarts.
                    await TheDialogService.Alert(L("Translation files are updated. You need to restart the application to use the updates"), "", new AlertOptions() { OkButtonText = L("DORIS_UI_OK") });
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The loading image is absolutely positioned near the page centre while the rest of
            // the page still renders beneath it.
            if (LanguageChanging == true)
            {
                builder.AddMarkupContent(0, "<img style=\"display:block;position:absolute;top:50%;left:50%\" src=\"loading2.gif\">");
            }

            // With a database file open, only a notice is rendered and the method returns early,
            // so no language buttons exist to click.
            if (DbDCProvider.DorisDbFileName != null)
            {
                builder.OpenComponent<RadzenText>(1);
                builder.AddComponentParameter(2, "Style", "margin-left:20px");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, L("DORIS_UI_LanguageChangeBeforeDbOpen"))));
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(5, "div");
            // The key handler sits on the wrapping div, so key presses are seen only when they
            // come from inside this page's content.
            builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDown));

            builder.OpenElement(7, "table");
            builder.AddAttribute(8, "style", "border:solid 1px #909090; width:100%;padding:10px");

            builder.OpenElement(9, "thead");
            builder.AddAttribute(10, "style", "border:solid 1px #909090; background-color:aliceblue");
            builder.OpenElement(11, "tr");
            builder.AddAttribute(12, "style", "margin-bottom:10px");

            builder.OpenElement(13, "th");
            builder.AddAttribute(14, "style", "padding:6px");
            builder.OpenComponent<RadzenText>(15);
            builder.AddComponentParameter(16, "Style", "margin-left:20px");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, L("DORIS_UI_Language"))));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(19, "th");
            builder.AddAttribute(20, "style", "width:250px;text-align:center");
            builder.OpenComponent<RadzenText>(21);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, L("DORIS_UI_UIAndOutputReports"))));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(24, "th");
            builder.AddAttribute(25, "style", "text-align:center");
            builder.OpenComponent<RadzenText>(26);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(28, L("DORIS_UI_ICDTranslation"));
                content.AddMarkupContent(29, " <br>( ");
                content.AddContent(30, L("DORIS_UI_NeededForTextBasedCoding"));
                content.AddContent(31, " )");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(32, "th");
            builder.AddAttribute(33, "style", "text-align:center");
            builder.OpenComponent<RadzenText>(34);
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddContent(36, L("DORIS_UI_ICDTranslationStatus"))));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Union drops duplicates by Language equality, so a language found in several lists
            // gets a single row; rows are then sorted by display name.
            var languages = TheDorisConfig.SupportedUILanguages
                .Union(TheDorisConfig.SupportedICDLanguages)
                .Union(TheDorisConfig.SupportedPrereleaseICDLanguages)
                .OrderBy(l => l.LanguageName);

            // Each row reuses the same sequence numbers, and with no key set, Blazor matches rows
            // by their position.
            foreach (var lang in languages)
            {
                builder.OpenElement(37, "tr");
                builder.AddAttribute(38, "style", "border-bottom:solid 1px #909090");

                builder.OpenElement(39, "td");
                builder.AddAttribute(40, "style", "margin-bottom:30px;padding:6px");
                string buttonText = lang.LanguageName;
                // The current language gets a primary-style button with no Click handler, so
                // clicking it does nothing; every other language gets a secondary button that
                // starts a change.
                if (lang == TheDorisConfig.TheLanguage)
                {
                    builder.OpenComponent<RadzenButton>(41);
                    builder.AddComponentParameter(42, "Style", "width:100px");
                    builder.AddComponentParameter(43, "Size", ButtonSize.Small);
                    builder.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(45, buttonText)));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<RadzenButton>(46);
                    builder.AddComponentParameter(47, "Style", "width:100px");
                    builder.AddComponentParameter(48, "Size", ButtonSize.Small);
                    builder.AddComponentParameter(49, "ButtonStyle", ButtonStyle.Secondary);
                    // The lambda captures lang, which C# makes a new variable on each foreach
                    // iteration, so each button switches to its own row's language.
                    builder.AddComponentParameter(50, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeLanguage(lang)));
                    builder.AddAttribute(51, "ChildContent", (RenderFragment)(content => content.AddContent(52, buttonText)));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(53, "td");
                builder.AddAttribute(54, "style", "text-align:center");
                // UI column: a green check when the language is in the UI list, a red cross
                // otherwise.
                if (TheDorisConfig.SupportedUILanguages.Contains(lang))
                {
                    builder.OpenComponent<RadzenIcon>(55);
                    builder.AddComponentParameter(56, "Icon", "check");
                    builder.AddComponentParameter(57, "Color", "Color.Green");
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<RadzenIcon>(58);
                    builder.AddComponentParameter(59, "Icon", "close");
                    builder.AddComponentParameter(60, "Color", "Color.Red");
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(61, "td");
                builder.AddAttribute(62, "style", "text-align:center");
                // ICD column counts a release or a prerelease translation as available.
                if (TheDorisConfig.SupportedICDLanguages.Union(TheDorisConfig.SupportedPrereleaseICDLanguages).Contains(lang))
                {
                    builder.OpenComponent<RadzenIcon>(63);
                    builder.AddComponentParameter(64, "Icon", "check");
                    builder.AddComponentParameter(65, "Color", "Color.Green");
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<RadzenIcon>(66);
                    builder.AddComponentParameter(67, "Icon", "close");
                    builder.AddComponentParameter(68, "Color", "Color.Red");
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(69, "td");
                builder.AddAttribute(70, "style", "text-align:center");
                // The status label depends only on membership in the prerelease list; every other
                // row is labelled Release.
                if (TheDorisConfig.SupportedPrereleaseICDLanguages.Contains(lang))
                {
                    builder.OpenElement(71, "span");
                    builder.AddContent(72, L("DORIS_UI_Prerelease"));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(73, "span");
                    builder.AddContent(74, L("DORIS_UI_Release"));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            // Closes the table but leaves the div open, so the messages below sit inside the div
            // and its key handler.
            builder.CloseElement();

            builder.OpenComponent<RadzenText>(75);
            builder.AddComponentParameter(76, "TextAlign", TextAlign.Center);
            builder.AddAttribute(77, "ChildContent", (RenderFragment)(content => content.AddContent(78, L("DORIS_UI_ClickTheLanguageButtonToChange"))));
            builder.CloseComponent();

            // Appears only after a change has completed during this component's life, because the
            // flag starts as null.
            if (LanguageChanging == false)
            {
                builder.OpenComponent<RadzenText>(79);
                builder.AddComponentParameter(80, "class", "rz-color-primary");
                builder.AddComponentParameter(81, "TextStyle", TextStyle.H6);
                builder.AddAttribute(82, "ChildContent", (RenderFragment)(content => content.AddContent(83, L("DORIS_UI_LanguageChangeCompleted"))));
                builder.CloseComponent();
            }

            // These warnings use the config's flags for its current language, not the row that was
            // just clicked.
            if (!TheDorisConfig.IsSupportedUILanguage)
            {
                builder.OpenComponent<RadzenText>(84);
                builder.AddAttribute(85, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<RadzenIcon>(86);
                    content.AddComponentParameter(87, "Icon", "warning");
                    content.AddComponentParameter(88, "IconStyle", (IconStyle?)IconStyle.Warning);
                    content.CloseComponent();
                    content.AddContent(89, " ");
                    content.AddContent(90, L("DORIS_UI_LanguageChangeMsgNotSupportedForUI"));
                }));
                builder.CloseComponent();
            }

            // Text-to-code warning, shown when the current language has no ICD translation
            // according to the config.
            if (!TheDorisConfig.IsSupportedICDLanguage)
            {
                builder.OpenComponent<RadzenText>(91);
                builder.AddAttribute(92, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<RadzenIcon>(93);
                    content.AddComponentParameter(94, "Icon", "warning");
                    content.AddComponentParameter(95, "IconStyle", (IconStyle?)IconStyle.Warning);
                    content.CloseComponent();
                    content.AddContent(96, " ");
                    content.AddContent(97, L("DORIS_UI_LanguageChangeMsgNotSupportedForTextToCode"));
                }));
                builder.CloseComponent();
            }

            // Closes the div that wraps the table and the messages.
            builder.CloseElement();
        }
    }
}
