/*
 * Turns the report page's measurement records into PDF files by filling HTML templates embedded in
 * the assembly and converting them with TuesPechkin. GeneratePDF filters Datas, picks layout
 * counts from IsO35Sch and the UI language, loads the enlarged or the standard template set, hides
 * columns with the Bootstrap class d-none, and has the user confirm an automatic comment before it
 * fills placeholders through App.FR.ReplaceAll, ReplaceString and the dictionaries set by
 * DicInitForTitle and DicInit. GetTableBody splits the rows into per-page string arrays, MakeChart
 * adds a chart as base64 text, and each page becomes one ObjectSettings entry that shares a header
 * written to a temporary file. A second document, whose header is rebuilt after
 * DicInitForTitle(false), is written to an anonymized path. The method changes shared fields such
 * as Datas, the row and column counts and the chart value lists, and clears the wait cursor on the
 * cancel path and after the main file is written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using BriveLix.Models.Enums;
using BriveLix.Models.DataBase;
using BriveLix.Services.Report;
using static BriveLix.Services.Report.Tools;
using static BriveLix.Pages.Report_Type1;
using BriveLix.Services;
using System.Drawing.Printing;
using TuesPechkin;
using BriveLix.Windows;
using static BriveLix.ConnectionHelper;
using System.Windows.Media.Media3D;
using Svg;
using System.Security.Policy;

namespace BriveLix.Pages
{
    public partial class Report_Type1 : Page, IReportPage
    {
        /// <summary>
        /// Declared async void, so callers get no task to await. Everything after the single await
        /// below continues on the UI thread and runs synchronously while templates are filled and
        /// PDFs are converted.
        /// </summary>
        private async void GeneratePDF()
        {
            SaveData();
            // Reassigns the shared Datas field, so records flagged Exclude stay removed from it
            // after this method returns, and every later First() call sees only the kept records.
            Datas = Datas.Where(x => !x.Exclude).ToList();
            // At least one kept record must have SYS above 0. Otherwise a localized message is
            // shown and the method returns before the cursor changes or any file is touched. This
            // also guarantees that First(x => x.SYS > 0) below finds a match.
            if (Datas.Where(x => x.SYS > 0).Count() == 0)
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            Cursor = Cursors.Wait;
            // Language code from the settings. Only an exact, case-sensitive "ru" selects the
            // smaller first-page row counts below.
            string cal = App.Settings.General.Lang;
            //문서 구조에 따른 행수 적용
            if (IsO35Sch == false)
            {
                // All four branches set the same column counts, 4 without CBP and 3 with CBP. Only
                // the first-page item count changes: 20 by default, 15 for Russian, 18 with
                // IsO35Sch, and 12 for Russian with IsO35Sch. ItemCount_FirstPage_OneRow is later
                // passed to GetTableBody for the non-CBP table only.
                if (cal.Equals("ru"))
                {
                    ItemCount_FirstPage_OneRow = 15;
                    Doc_NoCBP_Column = 4;
                    Doc_CBP_Column = 3;
                }
                else
                {
                    ItemCount_FirstPage_OneRow = 20;
                    Doc_NoCBP_Column = 4;
                    Doc_CBP_Column = 3;
                }
            }
            else
            {
                if (cal.Equals("ru"))
                {
                    ItemCount_FirstPage_OneRow = 12;
                    Doc_NoCBP_Column = 4;
                    Doc_CBP_Column = 3;
                }
                else
                {
                    ItemCount_FirstPage_OneRow = 18;
                    Doc_NoCBP_Column = 4;
                    Doc_CBP_Column = 3;
                }
            }

            // Date is read as Unix seconds and converted to the local time zone. The first record
            // in list order with SYS above 0 is used, so the start time depends on the order of
            // Datas, not on the smallest Date. FirstTime is the starting point later handed to
            // GetChartVales and MakeChart.
            DateTime FirstTime = DateTimeOffset.FromUnixTimeSeconds(Datas.First(x => x.SYS > 0).Date).LocalDateTime;
            StringBuilder sb = new StringBuilder();//debug
            // Resource names below are the entry assembly's name with spaces turned into
            // underscores, followed by the template's folder path. GetManifestResourceStream
            // returns null for a name that does not exist, and the StreamReader constructor then
            // throws, so renaming a template file needs the matching string changed here.
            Assembly asm = Assembly.GetEntryAssembly();
            // Bootstrap and style text are later pasted into each template in place of
            // {$bootstrap$} and {$style$}, because every PDF object is converted from its own
            // HtmlText.
            string Html_bootstrap = string.Empty; //스타일시트. bootstrap
            string Html_style = string.Empty;
            // The header is not part of any page body; wkhtmltopdf renders it from a temp file on
            // every page.
            string Html_header = string.Empty; //전체페이지 상단에 섞일 html의 header부분.

            // Filled only when an anonymized copy is built.
            string Html_headerAnonymous = string.Empty;


            //PDFDownload 상세보기 추가
            string html_Page1A = string.Empty;
            // Extra fixed pages of the enlarged layout. They stay empty in the standard layout,
            // and the footer, logo and token passes leave an empty string empty.
            string html_Page1B = string.Empty;
            string html_Page1C = string.Empty;
            string Html_PageDataLarge = string.Empty;

            //template
            string Html_Page22endTemplate = string.Empty;
            // Per-row templates handed to GetTableBody: the enlarged one, and the standard
            // 4-column and 3-column ones.
            string TableTemplate_Row_Large = string.Empty;
            string TableTemplate_NoCBP = string.Empty;
            string TableTemplate_CBP = string.Empty;

            //PDFDownload
            string html_RowData_NotCBP = string.Empty; //Row 부분의 html
            string html_RowData_CBP = string.Empty; //Row 부분의 html
            string html_RowData_Large = string.Empty; //Row 부분의 html

            // Not initialized here. Every branch below assigns it before use, as definite
            // assignment requires.
            string html_Page1; //실제 채워지는 template의 1P

            // The enlarged layout takes its stylesheets and header from EnlargedLayoutSettings and
            // its pages from Type1_O3_ABPM_Enlarged. These are a first page, three further fixed
            // pages 1A, 1B and 1C, a data page and two row fragments. The CBP and non-CBP table
            // templates and the continuation template stay empty in this layout.
            if (EnlargedPDF)
            {
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.EnlargedLayoutSettings.bootstrap.min.css"), Encoding.UTF8))
                {
                    Html_bootstrap = stream.ReadToEnd();
                }
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.EnlargedLayoutSettings.style.css"), Encoding.UTF8))
                {
                    Html_style = stream.ReadToEnd();
                }
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.EnlargedLayoutSettings.HtmlTemplate_Header.html"), Encoding.UTF8))
                {
                    Html_header = stream.ReadToEnd();
                }

                // Without IsO35Sch the enlarged first page comes from HtmlTemplate_Page1Se2; with
                // it, from HtmlTemplate_Page1.
                if (IsO35Sch == false)
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_Page1Se2.html"), Encoding.UTF8))
                    {
                        html_Page1 = stream.ReadToEnd();
                    }
                }
                else
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_Page1.html"), Encoding.UTF8))
                    {
                        html_Page1 = stream.ReadToEnd();
                    }
                }

                if (IsO35Sch == false)
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_Page1A.html"), Encoding.UTF8))
                    {
                        html_Page1A = stream.ReadToEnd();
                    }
                }
                else
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_Page1A.html"), Encoding.UTF8))
                    {
                        html_Page1A = stream.ReadToEnd();
                    }
                }

                if (IsO35Sch == false)
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_Page1B.html"), Encoding.UTF8))
                    {
                        html_Page1B = stream.ReadToEnd();
                    }
                }
                else
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_Page1B.html"), Encoding.UTF8))
                    {
                        html_Page1B = stream.ReadToEnd();
                    }
                }


                if (IsO35Sch == false)
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_Page1C.html"), Encoding.UTF8))
                    {
                        html_Page1C = stream.ReadToEnd();
                    }
                }
                else
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_Page1C.html"), Encoding.UTF8))
                    {
                        html_Page1C = stream.ReadToEnd();
                    }
                }

                // Data page template of the enlarged layout. One filled copy of it is made for
                // each page GetTableBody returns.
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlTemplate_PageDataLarge.html"), Encoding.UTF8))
                {
                    Html_PageDataLarge = stream.ReadToEnd();
                }
                // HtmlPart_RowData.hp wraps one column of rows and carries the {!HtmlPart_Row!}
                // token. HtmlPart_Row.hp is the per-row template given to GetTableBody.
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlPart_RowData.hp"), Encoding.UTF8))
                {
                    html_RowData_Large = stream.ReadToEnd();
                }
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_O3_ABPM_Enlarged.HtmlPart_Row.hp"), Encoding.UTF8))
                {
                    TableTemplate_Row_Large = stream.ReadToEnd();
                }

            }
            else
            {
                //((js css -> html) insert.
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.bootstrap.min.css"), Encoding.UTF8))
                {
                    // The standard layout reads its stylesheets and header from the HtmlTemplate
                    // root. Its first page comes from Type1, or from Type1_5Period_O3II when
                    // IsO35Sch is set.
                    Html_bootstrap = stream.ReadToEnd();
                }
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.style.css"), Encoding.UTF8))
                {
                    Html_style = stream.ReadToEnd();
                }
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
                {
                    Html_header = stream.ReadToEnd();
                }

                if (IsO35Sch == false)
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1.HtmlTemplate_Page1.html"), Encoding.UTF8))
                    {
                        html_Page1 = stream.ReadToEnd();
                    }
                }
                else
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1_5Period_O3II.HtmlTemplate_Page1.html"), Encoding.UTF8))
                    {
                        html_Page1 = stream.ReadToEnd();
                    }
                }

                //Page2P: 행내 자료 수가 있는 만큼 template에서 표를 채워나간다.
                if (Doc_NoCBP_Column != 2)
                {
                    // Doc_NoCBP_Column is 4 at this point, so the name resolves to
                    // HtmlTemplate_Page22end_4C.html. The unsuffixed HtmlTemplate_Page22end.html
                    // would be chosen only for a count of 2.
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1.HtmlTemplate_Page22end_{Doc_NoCBP_Column.ToString()}C.html"), Encoding.UTF8))
                    {
                        Html_Page22endTemplate = stream.ReadToEnd();
                    }
                }
                else
                {
                    using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1.HtmlTemplate_Page22end.html"), Encoding.UTF8))
                    {
                        Html_Page22endTemplate = stream.ReadToEnd();
                    }
                }


                // With the counts set above, these resolve to HtmlPart_Row_4C.hp for the non-CBP
                // table and HtmlPart_Row_3C.hp for the CBP table, so any new column count needs
                // matching resources.
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1.HtmlPart_Row_{Doc_NoCBP_Column.ToString()}C.hp"), Encoding.UTF8))
                {
                    TableTemplate_NoCBP = stream.ReadToEnd();
                }
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1.HtmlPart_Row_{Doc_CBP_Column.ToString()}C.hp"), Encoding.UTF8))
                {
                    TableTemplate_CBP = stream.ReadToEnd();
                }

                // Row data wrappers. The NotCBP one goes into the regular pages and the CBP one
                // into the CBP copies, both through {@RowData@}.
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1.HtmlPart_RowData_NotCBP.hp"), Encoding.UTF8))
                {
                    html_RowData_NotCBP = stream.ReadToEnd();
                }
                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.Type1.HtmlPart_RowData_CBP.hp"), Encoding.UTF8))
                {
                    html_RowData_CBP = stream.ReadToEnd();
                }
            }

            //data AFIB, OPP 장애
            if (HideAFIB)
            {
                // Replacing a class placeholder with the Bootstrap class d-none hides every
                // element that carries it. The same token is replaced in every template that can
                // hold it, because continuation pages and row fragments are filled separately from
                // the first page. The enlarged strings are touched only when EnlargedPDF is set.
                html_Page1 = html_Page1.Replace("{@AFIB_Class@}", "d-none");
                Html_Page22endTemplate = Html_Page22endTemplate.Replace("{@AFIB_Class@}", "d-none");
                TableTemplate_NoCBP = TableTemplate_NoCBP.Replace("{@AFIB_Class@}", "d-none");
                TableTemplate_CBP = TableTemplate_CBP.Replace("{@AFIB_Class@}", "d-none");
                html_RowData_NotCBP = html_RowData_NotCBP.Replace("{@AFIB_Class@}", "d-none");
                html_RowData_CBP = html_RowData_CBP.Replace("{@AFIB_Class@}", "d-none");

                if (EnlargedPDF)
                {
                    html_Page1B = html_Page1B.Replace("{@AFIB_Class@}", "d-none");
                    Html_PageDataLarge = Html_PageDataLarge.Replace("{@AFIB_Class@}", "d-none");
                    html_RowData_Large = html_RowData_Large.Replace("{@AFIB_Class@}", "d-none");
                    TableTemplate_Row_Large = TableTemplate_Row_Large.Replace("{@AFIB_Class@}", "d-none");
                }
            }
            if (HideOPP)
            {
                html_Page1 = html_Page1.Replace("{@OPP_Class@}", "d-none");
                Html_Page22endTemplate = Html_Page22endTemplate.Replace("{@OPP_Class@}", "d-none");
                TableTemplate_NoCBP = TableTemplate_NoCBP.Replace("{@OPP_Class@}", "d-none");
                TableTemplate_CBP = TableTemplate_CBP.Replace("{@OPP_Class@}", "d-none");
                html_RowData_NotCBP = html_RowData_NotCBP.Replace("{@OPP_Class@}", "d-none");
                html_RowData_CBP = html_RowData_CBP.Replace("{@OPP_Class@}", "d-none");

                if (EnlargedPDF)
                {
                    html_Page1B = html_Page1B.Replace("{@OPP_Class@}", "d-none");
                    Html_PageDataLarge = Html_PageDataLarge.Replace("{@OPP_Class@}", "d-none");
                    html_RowData_Large = html_RowData_Large.Replace("{@OPP_Class@}", "d-none");
                    TableTemplate_Row_Large = TableTemplate_Row_Large.Replace("{@OPP_Class@}", "d-none");
                }

            }
            if (HideMAP)
            {
                html_Page1 = html_Page1.Replace("{@MAP_Class@}", "d-none");
                Html_Page22endTemplate = Html_Page22endTemplate.Replace("{@MAP_Class@}", "d-none");
                TableTemplate_NoCBP = TableTemplate_NoCBP.Replace("{@MAP_Class@}", "d-none");
                TableTemplate_CBP = TableTemplate_CBP.Replace("{@MAP_Class@}", "d-none");

                html_RowData_NotCBP = html_RowData_NotCBP.Replace("{@MAP_Class@}", "d-none");
                html_RowData_CBP = html_RowData_CBP.Replace("{@MAP_Class@}", "d-none");

                // The MAP replacement also runs on the enlarged strings without checking
                // EnlargedPDF. When they were not loaded they are empty, and Replace leaves them
                // empty.
                html_Page1B = html_Page1B.Replace("{@MAP_Class@}", "d-none");
                Html_PageDataLarge = Html_PageDataLarge.Replace("{@MAP_Class@}", "d-none");
                html_RowData_Large = html_RowData_Large.Replace("{@MAP_Class@}", "d-none");
                TableTemplate_Row_Large = TableTemplate_Row_Large.Replace("{@MAP_Class@}", "d-none");
            }
            // Without CBP in Options, the cSYS, cDIA and cPP columns are hidden, but only in the
            // enlarged data templates. The standard layout uses a separate CBP table template
            // instead.
            if (Extension.HasCBP(Options) == false)
            {
                Html_PageDataLarge = Html_PageDataLarge.Replace("{@cSYS_Class@}", "d-none");
                html_RowData_Large = html_RowData_Large.Replace("{@cSYS_Class@}", "d-none");
                TableTemplate_Row_Large = TableTemplate_Row_Large.Replace("{@cSYS_Class@}", "d-none");

                Html_PageDataLarge = Html_PageDataLarge.Replace("{@cDIA_Class@}", "d-none");
                html_RowData_Large = html_RowData_Large.Replace("{@cDIA_Class@}", "d-none");
                TableTemplate_Row_Large = TableTemplate_Row_Large.Replace("{@cDIA_Class@}", "d-none");

                Html_PageDataLarge = Html_PageDataLarge.Replace("{@cPP_Class@}", "d-none");
                html_RowData_Large = html_RowData_Large.Replace("{@cPP_Class@}", "d-none");
                TableTemplate_Row_Large = TableTemplate_Row_Large.Replace("{@cPP_Class@}", "d-none");
            }

            // Keeps a record when its Condition is below 4, is one of 10 to 13 or 20 to 22, or
            // equals 23. For example, Conditions 2, 12 and 23 are kept, while 5 and 14 are
            // dropped. Only this subset feeds Calculation; Datas itself is not narrowed by this
            // filter.
            Calculationresult calculationresult = Calculation(Datas.Where(x => !(x.Condition >= 4 && x.Condition != 10 && x.Condition != 11 && x.Condition != 12 && x.Condition != 13
                && x.Condition != 20 && x.Condition != 21 && x.Condition != 22)
                || x.Condition == 23).ToList());

            //Autocomment
            string Comment = AutoComment(calculationresult, patient.Age);
            // The text from AutoComment is offered for editing in an input box. On OK, Windows
            // line breaks become <br> so they survive in HTML. On cancel, the cursor is reset and
            // no PDF is built.
            Window_InputBox window_InputBox = new Window_InputBox(LocalizeHelper.GetLocalizedValue<string>("Autocomment"), Comment);
            if (window_InputBox.ShowDialog() == true)
                Comment = window_InputBox.OutputString.Replace("\r\n", "<br>");
            else
            {
                // Cancelling leaves Datas already filtered, and no file is written.
                Cursor = null;
                return;
            }
            Cursor = Cursors.Wait;
            // Awaiting a short delay returns control to the UI message loop, so the restored wait
            // cursor can be shown after the dialog closes. The rest of the method then runs on the
            // UI thread without further awaits.
            await Task.Delay(20);
            // The comment goes only into the first page template.
            html_Page1 = html_Page1.Replace("{@AutoComment@}", Comment);
            // Footer details from pdfFooterSupport are filled into the first page and the three
            // extra enlarged pages only. In the standard layout, the 1A to 1C strings are empty
            // and stay empty.
            html_Page1 = pdfFooterSupport.ReplaceFooterInfo(html_Page1);
            html_Page1A = pdfFooterSupport.ReplaceFooterInfo(html_Page1A);
            html_Page1B = pdfFooterSupport.ReplaceFooterInfo(html_Page1B);
            html_Page1C = pdfFooterSupport.ReplaceFooterInfo(html_Page1C);
            //Dictionary init
            DicInitForTitle(true);
            // Both calls run before any ReplaceString call below. The anonymized header later
            // calls DicInitForTitle(false) before its own ReplaceString, so keep this order when
            // adding pages or passes.
            DicInit(calculationresult);

            // The passes run in a fixed order: localization through App.FR.ReplaceAll, device
            // details on the header, report data through ReplaceString, the logo, and finally the
            // stylesheets. Inserting the CSS text last keeps the bootstrap and style content out
            // of the earlier token passes.
            if (EnlargedPDF)
            {
                //언어처리
                html_Page1 = App.FR.ReplaceAll(html_Page1);
                // The header is localized here and then receives device details from the Device of
                // the first remaining record in Datas, so a mixed list is labelled by that record
                // alone.
                Html_header = App.FR.ReplaceAll(Html_header);
                html_Page1A = App.FR.ReplaceAll(html_Page1A);
                html_Page1B = App.FR.ReplaceAll(html_Page1B);
                html_Page1C = App.FR.ReplaceAll(html_Page1C);

                // The row fragment is localized and filled on its own because it is pasted into
                // the data page later, after these passes have already run on the page.
                Html_PageDataLarge = App.FR.ReplaceAll(Html_PageDataLarge);
                html_RowData_Large = App.FR.ReplaceAll(html_RowData_Large);
                //메타 데이터 추가
                Html_header = ReplaceDeviceInfo(Html_header, Datas.First().Device);
                //데이터 추가
                Html_header = ReplaceString(Html_header);
                html_Page1 = ReplaceString(html_Page1);
                Html_PageDataLarge = ReplaceString(Html_PageDataLarge);
                html_RowData_Large = ReplaceString(html_RowData_Large);
                html_Page1A = ReplaceString(html_Page1A);
                html_Page1B = ReplaceString(html_Page1B);
                html_Page1C = ReplaceString(html_Page1C);


                //로고추가
                html_Page1 = html_Page1.Replace($"{{@Miretix_Logo@}}", Properties.Resources.Logo);
                //로고추가
                html_Page1A = html_Page1A.Replace($"{{@Miretix_Logo@}}", Properties.Resources.Logo);
                //로고추가
                html_Page1B = html_Page1B.Replace($"{{@Miretix_Logo@}}", Properties.Resources.Logo);
                //로고추가
                html_Page1C = html_Page1C.Replace($"{{@Miretix_Logo@}}", Properties.Resources.Logo);

                //html
                Html_header = Html_header.Replace("{$bootstrap$}", Html_bootstrap);
                // The row fragment gets no stylesheet of its own; it ends up inside the data page,
                // which already carries both.
                html_Page1 = html_Page1.Replace("{$bootstrap$}", Html_bootstrap);
                html_Page1A = html_Page1A.Replace("{$bootstrap$}", Html_bootstrap);
                html_Page1B = html_Page1B.Replace("{$bootstrap$}", Html_bootstrap);
                html_Page1C = html_Page1C.Replace("{$bootstrap$}", Html_bootstrap);
                Html_PageDataLarge = Html_PageDataLarge.Replace("{$bootstrap$}", Html_bootstrap);

                Html_header = Html_header.Replace("{$style$}", Html_style);
                html_Page1 = html_Page1.Replace("{$style$}", Html_style);
                html_Page1A = html_Page1A.Replace("{$style$}", Html_style);
                html_Page1B = html_Page1B.Replace("{$style$}", Html_style);
                html_Page1C = html_Page1C.Replace("{$style$}", Html_style);

                Html_PageDataLarge = Html_PageDataLarge.Replace("{$style$}", Html_style);
            }
            else
            {
                //언어처리
                html_Page1 = App.FR.ReplaceAll(html_Page1);
                // The standard branch runs the same passes on every string, including the enlarged
                // ones, which are empty here. It also processes the continuation template and both
                // row wrappers.
                Html_header = App.FR.ReplaceAll(Html_header);
                Html_Page22endTemplate = App.FR.ReplaceAll(Html_Page22endTemplate);
                html_RowData_CBP = App.FR.ReplaceAll(html_RowData_CBP);
                html_RowData_NotCBP = App.FR.ReplaceAll(html_RowData_NotCBP);
                html_Page1A = App.FR.ReplaceAll(html_Page1A);
                html_Page1B = App.FR.ReplaceAll(html_Page1B);
                html_Page1C = App.FR.ReplaceAll(html_Page1C);
                Html_PageDataLarge = App.FR.ReplaceAll(Html_PageDataLarge);
                html_RowData_Large = App.FR.ReplaceAll(html_RowData_Large);
                //메타 데이터 추가
                Html_header = ReplaceDeviceInfo(Html_header, Datas.First().Device);
                //데이터 추가
                Html_header = ReplaceString(Html_header);
                html_Page1 = ReplaceString(html_Page1);
                html_RowData_CBP = ReplaceString(html_RowData_CBP);
                html_RowData_NotCBP = ReplaceString(html_RowData_NotCBP);
                Html_PageDataLarge = ReplaceString(Html_PageDataLarge);
                html_RowData_Large = ReplaceString(html_RowData_Large);
                html_Page1A = ReplaceString(html_Page1A);
                html_Page1B = ReplaceString(html_Page1B);
                html_Page1C = ReplaceString(html_Page1C);

                //로고추가
                html_Page1 = html_Page1.Replace($"{{@Miretix_Logo@}}", Properties.Resources.Logo);
                //로고추가
                html_Page1A = html_Page1A.Replace($"{{@Miretix_Logo@}}", Properties.Resources.Logo);
                //로고추가
                html_Page1B = html_Page1B.Replace($"{{@Miretix_Logo@}}", Properties.Resources.Logo);
                //로고추가
                html_Page1C = html_Page1C.Replace($"{{@Miretix_Logo@}}", Properties.Resources.Logo);

                //html
                Html_header = Html_header.Replace("{$bootstrap$}", Html_bootstrap);
                html_Page1 = html_Page1.Replace("{$bootstrap$}", Html_bootstrap);
                // The continuation template is a full HTML page per PDF object, so it needs its
                // own inlined stylesheets.
                Html_Page22endTemplate = Html_Page22endTemplate.Replace("{$bootstrap$}", Html_bootstrap);
                html_Page1A = html_Page1A.Replace("{$bootstrap$}", Html_bootstrap);
                html_Page1B = html_Page1B.Replace("{$bootstrap$}", Html_bootstrap);
                html_Page1C = html_Page1C.Replace("{$bootstrap$}", Html_bootstrap);
                Html_PageDataLarge = Html_PageDataLarge.Replace("{$bootstrap$}", Html_bootstrap);

                Html_header = Html_header.Replace("{$style$}", Html_style);
                html_Page1 = html_Page1.Replace("{$style$}", Html_style);
                Html_Page22endTemplate = Html_Page22endTemplate.Replace("{$style$}", Html_style);
                html_Page1A = html_Page1A.Replace("{$style$}", Html_style);
                html_Page1B = html_Page1B.Replace("{$style$}", Html_style);
                html_Page1C = html_Page1C.Replace("{$style$}", Html_style);

                Html_PageDataLarge = Html_PageDataLarge.Replace("{$style$}", Html_style);
            }
            //CBP
            string html_CBP_Page1 = html_Page1;
            // Strings are immutable, so these copies keep the fully processed state reached so
            // far. The regular and CBP variants then differ only in which row wrapper replaces
            // {@RowData@}.
            string Html_CBP_Page22endTemplate = Html_Page22endTemplate;
            string Html_PageDataLargeTemplate = Html_PageDataLarge;

            //template과 exam Data를 채움.
            //통상혈압, ABPM, CBP 출력 준비
            List<string> Page = new List<string>();
            // Each string[] is one page, and each element holds the HTML of one column on it. A
            // null element is treated as an empty column and hidden.
            List<string[]> Data_PagesString = new List<string[]>();
            List<string[]> Data_PagesString2 = new List<string[]>();
            List<string[]> Data_PagesStringLarge = new List<string[]>();//PDFPage

            if (EnlargedPDF)
            {
                // For each page GetTableBody returns, every placeholder {@HtmlPart_Column0@},
                // {@HtmlPart_Column1@} and so on is replaced by the row wrapper, with that
                // column's rows in {!HtmlPart_Row!}. A page with two columns fills Column0 and
                // Column1 and leaves any higher placeholders as they are. The third argument is 0
                // here, whereas the standard table passes ItemCount_FirstPage_OneRow.
                Html_PageDataLarge = Html_PageDataLarge.Replace("{@RowData@}", html_RowData_Large);
                sb.Clear();
                Data_PagesStringLarge = GetTableBody(TableTemplate_Row_Large, Column, 0, 1);
                Data_PagesStringLarge.ForEach(x =>
                {
                    // Each page starts from the same filled data page, so pages do not share
                    // replacements; the results are collected in Page in order.
                    var s = Html_PageDataLarge;
                    for (int i = 0; i < x.Length; i++)
                    {
                        s = s.Replace($"{{@HtmlPart_Column{i}@}}",
                            html_RowData_Large.Replace("{!HtmlPart_Row!}", x[i]));
                    }
                    Page.Add(s);
                });
            }
            else
            {
                //Page1
                html_Page1 = html_Page1.Replace("{@RowData@}", html_RowData_NotCBP);
                // The regular first page and continuation template receive the NotCBP wrapper, and
                // the CBP copies receive the CBP wrapper. Both still hold their {!HtmlPart_RowN!}
                // tokens, which are filled per page below.
                Html_Page22endTemplate = Html_Page22endTemplate.Replace("{@RowData@}", html_RowData_NotCBP);
                //CBP
                html_CBP_Page1 = html_CBP_Page1.Replace("{@RowData@}", html_RowData_CBP);
                Html_CBP_Page22endTemplate = Html_CBP_Page22endTemplate.Replace("{@RowData@}", html_RowData_CBP);

                sb.Clear();
                // Only the non-CBP table gets ItemCount_FirstPage_OneRow, because its page 0 is
                // merged into the first page. EnlargedPDF is false inside this branch, so the last
                // argument is 0 for both calls.
                Data_PagesString = GetTableBody(TableTemplate_NoCBP, Doc_NoCBP_Column,
                    ItemCount_FirstPage_OneRow, EnlargedPDF ? 1 : 0);
                Data_PagesString2 = GetTableBody(TableTemplate_CBP, Doc_CBP_Column, 0, EnlargedPDF ? 1 : 0);

                // Page 0 is merged into the first page template. A null column gets hidden through
                // its {@visibility_rowN@} token; otherwise {!HtmlPart_RowN!} receives that
                // column's rows. For example, with 4 columns where only 0 and 1 hold data, rows 2
                // and 3 are marked hidden. Indexing [0] needs GetTableBody to return at least one
                // page.
                for (int count = Data_PagesString[0].Length, i = 0; i < Data_PagesString[0].Length; i++)
                {
                    if (Data_PagesString[0][i] == null)
                    {
                        //hide column
                        html_Page1 = html_Page1.Replace("{@visibility_row" + i.ToString() + "@}", "hidden");
                    }
                    else
                        html_Page1 = html_Page1.Replace("{!HtmlPart_Row" + i.ToString() + "!}", Data_PagesString[0][i]);
                }
            }

            //Chart를 남기기로 하였다.

            GetChartVales(FirstTime);
            int not_null_item = ChartValues_cSYS.Count();
            // GetChartVales runs first with the same FirstTime, and MakeChart then receives the
            // ChartValues_SYS, ChartValues_DIA and ChartValues_HR fields. The image bytes become
            // base64 text for {!chart_src!}, on page 1C in the enlarged layout and on the first
            // page otherwise.
            System.Drawing.Image image = MakeChart(FirstTime, ChartValues_SYS, ChartValues_DIA, ChartValues_HR);
            string base64String = Convert.ToBase64String(BriveLix.Services.ImageHelper.ImageToByteArray(image));

            if (EnlargedPDF)
            {
                html_Page1C = html_Page1C.Replace("{!chart_src!}", base64String);
            }
            else
            {
                html_Page1 = html_Page1.Replace("{!chart_src!}", base64String);
            }

            // TuesPechkin's StandardConverter uses a PdfToolset whose wkhtmltopdf library is
            // deployed to a temporary folder for either CPU architecture. A separate converter is
            // created later for the anonymized copy.
            IConverter converter =
            new StandardConverter(
                new PdfToolset(
                    new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));

            //Header HTML 분리 체결. headerSettum 일방적으로 고정(nuget dll 소스 참조) to make the header fixed.
            var headerPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
            // The header is given as a file location through HtmlUrl rather than as text, so it is
            // written to a temp file with a unique Guid name. The file is deleted after
            // conversion, whether or not Convert throws.
            File.WriteAllText(headerPath, Html_header);

            var headerSettings = new HeaderSettings();
            headerSettings.HtmlUrl = headerPath;

            // wkhtmltopdf draws the header inside the top margin, so this margin sets the header's
            // room: 7 cm for the enlarged header and 3.5 cm for the standard one.
            double titleTOP = 0;
            if (EnlargedPDF == true)
            {
                titleTOP = 7;
            }
            else
            {
                titleTOP = 3.5;
            }
            // Global settings apply to the whole PDF: A4 paper, 300 DPI with images at 600, color
            // output, an outline, no side margins, and a 0.9 cm bottom margin for the localized
            // footer text.
            HtmlToPdfDocument document = new HtmlToPdfDocument
            {
                GlobalSettings =
            {
                DPI=300,//300px;
                ImageDPI=600,
                ProduceOutline = true,
                ColorMode = GlobalSettings.DocumentColorMode.Color, //Grey 는 회색이 되어버림.

                DocumentTitle = "TalleTix Analyzer Report",
                PaperSize = PaperKind.A4,
                Margins =new MarginSettings
                {
                    Top = titleTOP,
                    Bottom = 0.9,
                    Left=0,
                    Right=0,
                    Unit =Unit.Centimeters
                }
            },
                Objects =
            {
                new ObjectSettings
                {
                    // 4/3.0 is floating-point division, about 1.333. Writing 4/3 would be integer
                    // division and give a zoom of 1. Every object in both documents uses this same
                    // zoom.
                    LoadSettings=new LoadSettings{ZoomFactor =4/3.0 },
                    HtmlText = html_Page1,
                    HeaderSettings = headerSettings,
                    FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                }
            }
            };

            // Objects render in list order, so the enlarged PDF reads first page, 1A, 1B, 1C, then
            // one page per entry in Page. All objects share the same header file.
            if (EnlargedPDF)
            {
                document.Objects.Add(new ObjectSettings
                {
                    LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                    HtmlText = html_Page1A,
                    HeaderSettings = headerSettings,
                    FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                });
                document.Objects.Add(new ObjectSettings
                {
                    LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                    HtmlText = html_Page1B,
                    HeaderSettings = headerSettings,
                    FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                });
                document.Objects.Add(new ObjectSettings
                {
                    LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                    HtmlText = html_Page1C,
                    HeaderSettings = headerSettings,
                    FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                });
                Page.ForEach(x =>
                {
                    document.Objects.Add(new ObjectSettings
                    {
                        LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                        HtmlText = x,
                        HeaderSettings = headerSettings,
                        FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                    });
                });
            }
            else
            {
                // Continuation pages start at index 1 because page 0 already went into the first
                // page. Each uses a fresh copy of the template. For a null column, the visibility
                // token becomes hidden, and because string.Replace with a null replacement removes
                // the text, its {!HtmlPart_RowN!} token disappears as well.
                for (int i = 1; i < Data_PagesString.Count; i++)
                {
                    string html = Html_Page22endTemplate;
                    for (int j = 0; j < Doc_NoCBP_Column; j++)
                    {
                        if (Data_PagesString[i][j] == null)
                            html = html.Replace("{@visibility_row" + j.ToString() + "@}", "hidden");
                        html = html.Replace("{!HtmlPart_Row" + j.ToString() + "!}", Data_PagesString[i][j]);
                    }
                    var new_html = html;
                    document.Objects.Add(new ObjectSettings
                    {
                        LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                        HtmlText = new_html,
                        HeaderSettings = headerSettings,
                        FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                    });
                }
                // CBP continuation pages are added only when Options carries the CBP flag. They
                // come after all regular pages, again start from index 1, and use the 3-column
                // layout.
                if (Options.HasFlag(Option.CBP))
                {
                    for (int i = 1; i < Data_PagesString2.Count; i++)
                    {
                        string html = Html_CBP_Page22endTemplate;
                        //Page1.html_Page1P에서 html row 관리는 없다. 그냥 replace로만 대체가 된다.
                        for (int j = 0; j < Doc_CBP_Column; j++)
                        {
                            if (Data_PagesString2[i][j] == null)
                                html = html.Replace("{@visibility_row" + j.ToString() + "@}", "hidden");
                            html = html.Replace("{!HtmlPart_Row" + j.ToString() + "!}", Data_PagesString2[i][j]);
                        }
                        var new_html = html;
                        document.Objects.Add(new ObjectSettings
                        {
                            LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                            HtmlText = new_html,
                            HeaderSettings = headerSettings,
                            FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                        });
                    }
                }
            }//else

            byte[] result;
            try
            {
                // Convert builds the whole PDF in memory; the finally block removes the header
                // file even when conversion fails.
                result = converter.Convert(document);
            }
            finally
            {
                File.Delete(headerPath);
            }
            // Directory.CreateDirectory does nothing when the folder already exists. The file name
            // comes from Tools.GenerateFileName, using the first record's Device and the patient.
            // WriteAllBytes replaces any file already at that path.
            string folder = Path.Combine(Path.Combine(App.BasePath, "Report"), patient.ID);
            Directory.CreateDirectory(folder);
            string filepath = Tools.GenerateFileName((DeviceEnum)Datas.First().Device, FileFormat.pdf, patient);
            File.WriteAllBytes(filepath, result);

            // The cursor is cleared once the main file is written, before the anonymized copy is
            // built.
            Cursor =null;

            // When the returned value equals "OV5", only a localized message is shown. No
            // anonymized file is written, and the open-folder prompt below is not offered.
            string filepathAnonymous = Tools.GenerateAnonymFile(FileFormat.pdf, patient);
            if (filepathAnonymous.Equals("OV5"))
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>(" PDFOccopied"));
            }
            else
            {

                //익명화된 파일 생성

                using (var stream = new StreamReader(asm.GetManifestResourceStream($"{ asm.GetName().Name.Replace(" ", "_")}.HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
                {
                    // A fresh header is read because Html_header already had its tokens replaced.
                    // It always comes from the standard header template. Only the header is
                    // rebuilt; the page bodies filled above are reused as they are.
                    Html_headerAnonymous = stream.ReadToEnd();
                }

                // Re-initializes the title dictionary with false before ReplaceString runs on this
                // header; DicInit is not called again.
                DicInitForTitle(false);
                // The same localization, device, data and stylesheet passes as the main header, in
                // the same order, with the CSS again inserted last.
                Html_headerAnonymous = App.FR.ReplaceAll(Html_headerAnonymous);
                //메타 데이터 추가
                Html_headerAnonymous = ReplaceDeviceInfo(Html_headerAnonymous, Datas.First().Device);
                //데이터 추가
                Html_headerAnonymous = ReplaceString(Html_headerAnonymous);

                //html
                Html_headerAnonymous = Html_headerAnonymous.Replace("{$bootstrap$}", Html_bootstrap);
                Html_headerAnonymous = Html_headerAnonymous.Replace("{$style$}", Html_style);

                //Data.
                IConverter converterAnonymous =
           new StandardConverter(
               new PdfToolset(
                   new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));

                //Header HTML 분리 체결. headerSettum 일방적 고정.
                var headerPathAnonymous = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
                // A second temp header with its own Guid name keeps the two conversions from
                // sharing a path. It is deleted in the finally block below.
                File.WriteAllText(headerPathAnonymous, Html_headerAnonymous);

                var headerSettingsAnonymous = new HeaderSettings();
                headerSettingsAnonymous.HtmlUrl = headerPathAnonymous;

                // Mirrors the main document, but its top margin is 3.5 cm in both layouts and
                // every object points to the anonymized header.
                HtmlToPdfDocument documentAnonymous = new HtmlToPdfDocument
                {
                    GlobalSettings =
            {
                DPI=300,//300px;
                ImageDPI=600,

                ProduceOutline = true,
                ColorMode = GlobalSettings.DocumentColorMode.Color, //Grey 는 회색이 되어버림.

                DocumentTitle = "TalleTix Analyzer Report",
                PaperSize = PaperKind.A4,
                Margins =new MarginSettings
                {
                    Top = 3.5,
                    Bottom = 0.9,
                    Left=0,
                    Right=0,
                    Unit =Unit.Centimeters
                }
            },
                    Objects =
            {
                new ObjectSettings
                {
                    // HtmlText reuses html_Page1 from the main document unchanged.
                    LoadSettings=new LoadSettings{ZoomFactor =4/3.0 },
                    HtmlText = html_Page1,
                    HeaderSettings = headerSettingsAnonymous,
                    //footer
                    FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                }
            }
                };

                // Same pages in the same order as the main document, including every entry in
                // Page.
                if (EnlargedPDF)
                {
                    documentAnonymous.Objects.Add(new ObjectSettings
                    {
                        LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                        HtmlText = html_Page1A,
                        HeaderSettings = headerSettingsAnonymous,
                        FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                    });
                    documentAnonymous.Objects.Add(new ObjectSettings
                    {
                        LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                        HtmlText = html_Page1B,
                        HeaderSettings = headerSettingsAnonymous,
                        FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                    });
                    documentAnonymous.Objects.Add(new ObjectSettings
                    {
                        LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                        HtmlText = html_Page1C,
                        HeaderSettings = headerSettingsAnonymous,
                        FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                    });
                    Page.ForEach(x =>
                    {
                        documentAnonymous.Objects.Add(new ObjectSettings
                        {
                            LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                            HtmlText = x,
                            HeaderSettings = headerSettingsAnonymous,
                            FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                        });
                    });
                }
                else
                {

                    //1번에서 나머지 row 처리
                    for (int i = 1; i < Data_PagesString.Count; i++)
                    {
                        // Continuation pages are rebuilt from the template and Data_PagesString
                        // rather than copied from the main document's objects; the resulting text
                        // is the same.
                        string html = Html_Page22endTemplate;
                        //Page1.html_Page1P에서 html row 관리는 없다. 그냥 replace로만 대체가 된다.
                        for (int j = 0; j < Doc_NoCBP_Column; j++)
                        {
                            if (Data_PagesString[i][j] == null)
                                html = html.Replace("{@visibility_row" + j.ToString() + "@}", "hidden");
                            html = html.Replace("{!HtmlPart_Row" + j.ToString() + "!}", Data_PagesString[i][j]);
                        }
                        var new_html = html;
                        documentAnonymous.Objects.Add(new ObjectSettings
                        {
                            LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                            HtmlText = new_html,
                            HeaderSettings = headerSettingsAnonymous,
                            FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                        });
                    }
                    // Same CBP condition and page range as in the main document.
                    if (Options.HasFlag(Option.CBP))
                    {
                        for (int i = 1; i < Data_PagesString2.Count; i++)
                        {
                            string html = Html_CBP_Page22endTemplate;
                            //Page1.html_Page1P에서 html row 관리는 없다. 그냥 replace로만 대체가 된다.
                            for (int j = 0; j < Doc_CBP_Column; j++)
                            {
                                if (Data_PagesString2[i][j] == null)
                                    html = html.Replace("{@visibility_row" + j.ToString() + "@}", "hidden");
                                html = html.Replace("{!HtmlPart_Row" + j.ToString() + "!}", Data_PagesString2[i][j]);
                            }
                            var new_html = html;
                            documentAnonymous.Objects.Add(new ObjectSettings
                            {
                                LoadSettings = new LoadSettings { ZoomFactor = 4 / 3.0 },
                                HtmlText = new_html,
                                HeaderSettings = headerSettingsAnonymous,
                                FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                            });
                        }
                    }
                }

                byte[] resultAnonymous;
                try
                {
                    // Same pattern as the main document: convert, then delete the temp header
                    // whatever the outcome.
                    resultAnonymous = converterAnonymous.Convert(documentAnonymous);
                }
                finally
                {
                    File.Delete(headerPathAnonymous);
                }
                // Written to the path from GenerateAnonymFile; any existing file there is
                // replaced.
                File.WriteAllBytes(filepathAnonymous, resultAnonymous);

                Cursor = null;
                // Offers to open the folder of the main, non-anonymized file. This prompt is
                // reached only after the anonymized copy has been written.
                PrivateFunction.Report.AskOpenfolder(filepath);
            }
        }
    }
}
