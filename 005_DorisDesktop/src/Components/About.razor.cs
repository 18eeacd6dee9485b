/*
 * Renders a read-only About panel made of four vertical Radzen stacks, each holding one card with
 * a bold localized label and a value. The values are the DORIS version with its last dot segment
 * removed, the first seven characters of the ICD version, the app's own version string from MAUI
 * AppInfo, and the current language name. Every label goes through L, which reads the injected
 * config at render time, so the text follows whatever language the config currently holds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Maui.ApplicationModel;
using Radzen;
using Radzen.Blazor;

using OCT;
using OCT.Base;
using DorisConfig;

namespace DorisDesktop.Components
{
    public class About : ComponentBase
    {
        /// <summary>
        /// Injected configuration that supplies both version strings, the current language and the
        /// resource table that L reads.
        /// </summary>
        [Inject] private IDorisConfig TheDorisConfig { get; set; }

        /// <summary>
        /// Looks up a resource key in the config's language resource for the current language; it
        /// runs on every render, so a language change shows on the next render.
        /// </summary>
        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        public string ShortVersion()
        {
            var index = TheDorisConfig.DORISVersion.LastIndexOf('.');
            return TheDorisConfig.DORISVersion.Substring(0, index);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are constants unique within the method so Blazor's diff can match
            // frames between renders; they must not be computed at runtime.
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenCard>(3);
                stack.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(5, "b");
                    card.AddContent(6, L("DORIS_UI_DorisVersion"));
                    card.AddContent(7, ":");
                    card.CloseElement();
                    // Literal space between the bold label and its value.
                    card.AddMarkupContent(8, " ");
                    card.AddContent(9, ShortVersion());
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(10);
            builder.AddComponentParameter(11, "Orientation", Orientation.Vertical);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenCard>(13);
                stack.AddAttribute(14, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(15, "b");
                    card.AddContent(16, L("DORIS_UI_ICD11Version"));
                    card.AddContent(17, ":");
                    card.CloseElement();
                    card.AddMarkupContent(18, " ");
                    // Keeps only the first seven characters; the string needs at least seven or
                    // Substring throws.
                    card.AddContent(19, TheDorisConfig.ICDVersion.Substring(0, 7));
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(20);
            builder.AddComponentParameter(21, "Orientation", Orientation.Vertical);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenCard>(23);
                stack.AddAttribute(24, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(25, "b");
                    card.AddContent(26, L("DORIS_UI_SoftwareVersion"));
                    card.AddContent(27, ":");
                    card.CloseElement();
                    card.AddMarkupContent(28, " ");
                    card.OpenElement(29, "span");
                    card.AddAttribute(30, "class", "sml");
                    // The software version comes from the MAUI platform rather than the config.
                    card.AddContent(31, AppInfo.Current.VersionString);
                    card.CloseElement();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(32);
            builder.AddComponentParameter(33, "Orientation", Orientation.Vertical);
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenCard>(35);
                stack.AddAttribute(36, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(37, "b");
                    card.AddContent(38, L("DORIS_UI_Language"));
                    card.AddContent(39, ":");
                    card.CloseElement();
                    card.AddMarkupContent(40, " ");
                    card.OpenElement(41, "span");
                    card.AddAttribute(42, "class", "sml");
                    card.AddContent(43, TheDorisConfig.TheLanguage.LanguageName);
                    card.CloseElement();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

    }
}
