/*
 * Builds the page's PDF report from HTML templates embedded in the entry assembly. For each limb
 * it fills the group fragment (last measurement with chart, then average) and the row fragment
 * (all measurements), then splices these into the page template and substitutes the placeholders.
 * ConvertToPdf turns header and page into PDF bytes. The page body is converted twice: once with
 * the patient header, once with a header rebuilt after DicInitForTitle(false). Several steps
 * depend on order: column hiding before filling, the class-clearing regex after filling, and CSS
 * inlining last.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using TuesPechkin;
using BriveLix.Models.Enums;
using BriveLix.Services.Report;
using MessageBox = BriveLix.Windows.MessageBox;

namespace BriveLix.Pages
{
    public partial class Report_Type4 : Page
    {
        /// <summary>
        /// PDF of a two-arm (with ABI four-limb) set: per limb the last measurement with its
        /// wave chart, the average, and every measurement; then an anonymous copy whose header
        /// carries no patient details. Built after Report_Type2.GeneratePDF.
        /// </summary>
        private async void GeneratePDF()
        {
            SaveData();
            // A set whose readings all failed (every SYS 0 or less) counts as no data, so no file
            // is written and the cursor is not yet changed.
            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            Cursor = Cursors.Wait;
            // Lets the dispatcher draw the wait cursor before the work on the UI thread.
            await Task.Delay(20);

            Assembly asm = Assembly.GetEntryAssembly();
            string Read(string name)
            {
                // The resource name is the entry assembly's name with spaces turned into
                // underscores, then ".HtmlTemplate." and the file name. For an assembly "Brive
                // Lix" this gives "Brive_Lix.HtmlTemplate.style.css". A missing resource gives a
                // null stream, which StreamReader rejects with an exception.
                using (var reader = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate." + name), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            string html_bootstrap = Read("bootstrap.min.css");
            string html_style = Read("style.css");
            string html_header = Read("HtmlTemplate_Header.html");
            string html_Page = ReplaceTHead(Read("Type4.HtmlTemplate.html"));
            string html_Group = Read("Type4.HtmlPart_Group.hp");
            string html_Row = Read("Type4.HtmlPart_Row.hp");

            // Hidden columns get "d-none" before the rows are filled.
            var hidden = new List<string>();
            if (!Extension.HasCBP(Options)) hidden.Add("{@CBP_Class@}");
            if (!Options.HasAFIB() || HideAFIB_IsChecked) hidden.Add("{@AFIB_Class@}");
            if (HideOPP_Vascular) hidden.Add("{@OPP_Class@}");
            if (HideMAP_Vascular) hidden.Add("{@MAP_Class@}");
            // The same keys are replaced in all three templates because each one carries them.
            // This must happen before the loop below, since GroupRow and ReplaceListWithGroups
            // copy html_Group and html_Row as they stand.
            foreach (var key in hidden)
            {
                html_Page = html_Page.Replace(key, "d-none");
                html_Group = html_Group.Replace(key, "d-none");
                html_Row = html_Row.Replace(key, "d-none");
            }
            // The leg tables show only with ABI.
            html_Page = html_Page.Replace("{@ABI_style@}", Options.HasABI() ? "" : "display:none");

            // This array sets the order of the limbs in each of the three sections: right before
            // left, arms before legs.
            var parts = Options.HasABI()
                ? new[] { BodyPart.RightArm, BodyPart.LeftArm, BodyPart.RightLeg, BodyPart.LeftLeg }
                : new[] { BodyPart.RightArm, BodyPart.LeftArm };
            var lastMeasure = new StringBuilder();
            var average = new StringBuilder();
            var measureList = new StringBuilder();
            foreach (var part in parts)
            {
                var last = GetLastMeasure(part);
                var chart = MakeChart(last, 240, 80);
                // Only the last measurement gets a chart; an empty chart hides its cell rather
                // than leaving a blank image.
                lastMeasure.Append(GroupRow(last).Replace("{@Chart@}", chart.Base64Image).Replace("{@Chart_Class@}", chart.IsVisible ? "" : "d-none"));
                average.Append(GroupRow(AverageOf(part)).Replace("{@Chart_Class@}", "d-none"));
                // With "hide error messages", failed readings are left out of the list.
                measureList.Append(ReplaceListWithGroups(html_Row, GetMeasureList(part).Where(x => !(App.Settings.Report.HideErrorMessage && x.SYS <= 0))));
            }
            html_Page = html_Page.Replace("{@LastMeasure@}", lastMeasure.ToString())
                .Replace("{@Average@}", average.ToString())
                .Replace("{@MeasureList@}", measureList.ToString());
            // Class placeholders of values under the thresholds stay empty.
            html_Page = Regex.Replace(html_Page, @"\{@\w+_Class@\}", "");

            // DicInit fills the shared dictionary used for both page and header; DicInitForTitle
            // later refills it for the anonymous header.
            DicInit();
            html_Page = Tools.ReplaceString(dictionary, App.FR.ReplaceAll(html_Page));
            // Datas[0] exists here because the check above returned on a set with no valid
            // reading.
            html_header = Tools.ReplaceString(dictionary, ReplaceDeviceInfo(App.FR.ReplaceAll(html_header), Datas[0].Device));
            html_Page = pdfFooterSupport.ReplaceFooterInfo(html_Page.Replace("{@Miretix_Logo@}", Properties.Resources.Logo));
            // The stylesheets go in last, so none of the replacements or the class regex above
            // scan or alter the CSS text.
            html_Page = html_Page.Replace("{$bootstrap$}", html_bootstrap).Replace("{$style$}", html_style);
            html_header = html_header.Replace("{$bootstrap$}", html_bootstrap).Replace("{$style$}", html_style);

            string folder = Path.Combine(Path.Combine(App.BasePath, "Report"), patient.ID);
            Directory.CreateDirectory(folder);
            string filepath = Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.pdf, patient);
            File.WriteAllBytes(filepath, ConvertToPdf(html_header, html_Page));
            Cursor = null;
            // "OV5" means the anonymous file cannot be written: only the message shows.
            string filepathAnonymous = Tools.GenerateAnonymFile(FileFormat.pdf, patient);
            if (filepathAnonymous.Equals("OV5"))
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>(" PDFOccopied"));
                return;
            }
            // Only the header carries patient details, so only it is built again.
            DicInitForTitle(false);
            // The template is read again because html_header already holds the patient values; the
            // dictionary now comes from DicInitForTitle(false).
            string html_headerAnonymous = Tools.ReplaceString(dictionary, ReplaceDeviceInfo(App.FR.ReplaceAll(Read("HtmlTemplate_Header.html")), Datas[0].Device));
            html_headerAnonymous = html_headerAnonymous.Replace("{$bootstrap$}", html_bootstrap).Replace("{$style$}", html_style);
            // The anonymous file reuses html_Page unchanged, so both PDFs have the same body.
            File.WriteAllBytes(filepathAnonymous, ConvertToPdf(html_headerAnonymous, html_Page));
            // This is reached only after both files are written; the early return on "OV5" leaves
            // the named PDF written without asking.
            PrivateFunction.Report.AskOpenfolder(filepath);

            // This local function reads html_Group after the hidden-column keys were replaced, so
            // every group inherits them.
            string GroupRow(Class_AverageBox.Group group)
            {
                // Legs show ABI and no AFIB, arms the other way round (as ReplaceListWithGroups).
                string row = ReplaceWithGroup(html_Group, group).Replace(group.Part.IsLeg() ? "{@AFIB_Class@}" : "{@ABI_Class@}", "d-none");
                return RenderColor_List(row, group);
            }
        }

        /// <summary>
        /// Any part other than the three arm and leg cases, including None, falls to the left leg's
        /// average.
        /// </summary>
        private Class_AverageBox.Group AverageOf(BodyPart part)
        {
            switch (part)
            {
                case BodyPart.RightArm: return AverageBox.RightArm;
                case BodyPart.LeftArm: return AverageBox.LeftArm;
                case BodyPart.RightLeg: return AverageBox.RightLeg;
                default: return AverageBox.LeftLeg;
            }
        }

        /// <summary>
        /// One A4 page object with the header passed by URL, as in the other report pages.
        /// </summary>
        private static byte[] ConvertToPdf(string html_header, string html_Page)
        {
            // The header HTML goes to a uniquely named temp file because HeaderSettings takes a
            // URL, not text.
            string headerPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
            File.WriteAllText(headerPath, html_header);
            // The 3.5 cm top margin leaves room for the URL header on every page; side margins are
            // zero.
            var document = new HtmlToPdfDocument
            {
                GlobalSettings =
                {
                    DPI = 300,
                    ImageDPI = 600,
                    ProduceOutline = true,
                    ColorMode = GlobalSettings.DocumentColorMode.Color,
                    DocumentTitle = "TalleTix Analyzer Report",
                    PaperSize = PaperKind.A4,
                    Margins = new MarginSettings { Top = 3.5, Bottom = 0.9, Left = 0.0, Right = 0.0, Unit = Unit.Centimeters }
                }
            };
            document.Objects.Add(new ObjectSettings
            {
                LoadSettings = new LoadSettings { ZoomFactor = 4.0 / 3.0 },
                HtmlText = html_Page,
                HeaderSettings = new HeaderSettings { HtmlUrl = headerPath },
                FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
            });
            // A new converter is built for each call, so the two PDFs of one report are made by
            // separate converters.
            IConverter converter = new StandardConverter(new PdfToolset(new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));
            try
            {
                return converter.Convert(document);
            }
            finally
            {
                // The temp header is deleted whether conversion succeeds or throws.
                File.Delete(headerPath);
            }
        }
    }
}
