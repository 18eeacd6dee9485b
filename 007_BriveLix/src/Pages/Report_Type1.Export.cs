/*
 * Exports the page's measurement records as an Excel workbook built from an embedded template, and
 * as an HL7 FHIR bundle written by Report_Type4. It also holds the helpers that cut records into
 * HTML table rows and pages, collect chart points, and sort hours into day or night. GenerateXLSX
 * overwrites Datas with its filtered list, then calls Calculation, DicInit and DicInitForTitle
 * before it fills the Data, Pill memo and Summary sheets. Last, it draws the chart from the points
 * that GetChartVales gathers. GetTableBody and GetChartVales both walk Datas in stored order and
 * write into page-level state: the sb builder and the ChartValues_* collections. IsDay reads the
 * sleep and wake hours from the first record only, so Datas must not be empty when it is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BriveLix.Models.DataBase;
using BriveLix.Windows;
using System.Drawing;
using LiveCharts.Defaults;
using LiveCharts;
using Newtonsoft.Json;
using static ZENRANIX.Structure.Records;
using System.Windows.Media;

namespace BriveLix.Pages
{
    /// <summary>
    /// Report_Type1.xaml 的互動邏輯
    /// </summary>
    public partial class Report_Type1 : Page, IReportPage
    {
        #region GenerateXLSX
        /// <summary>
        /// Saves pending edits with SaveData and then replaces Datas with only the records not
        /// marked Exclude, so any later export on this page sees the shortened list. The method
        /// stops with a localized message when no remaining record has a positive SYS. That
        /// guarantee matters later: Datas.First() for the file name and Datas.First(x =&gt; x.SYS
        /// &gt; 0) for the chart would both throw on an empty match.
        /// </summary>
        private async void GenerateXLSX()
        {
            SaveData();
            Datas = Datas.Where(x => x.Exclude == false).ToList();
            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                Windows.MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            // The wait cursor stays until the workbook is saved. The awaited delay hands control
            // back to the UI thread for a moment before the long synchronous work below begins.
            Cursor = Cursors.Wait;
            //這delay有存在感
            //不delay的話IDE就會確定這個async是多餘的（雷
            await Task.Delay(20);

            // The resource name is the entry assembly name with spaces turned into underscores,
            // followed by the template folder path. IsO35Sch chooses the Type1_5Period_O3II
            // template over the plain Type1 one.
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
            Stream stream;
            if (IsO35Sch)
            {
                stream = asm.GetManifestResourceStream(
                    asm.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Type1_5Period_O3II.Template.xlsx");
            }
            else
            {
                stream = asm.GetManifestResourceStream(
                    asm.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Type1.Template.xlsx");
            }
            // Calculation receives only the records whose Condition is below 4 or is one of 10–13
            // or 20–23. GetChartVales accepts exactly the same set, so the summary figures and the
            // chart draw on the same readings. For example, a record with Condition 4 or 5 is left
            // out of both.
            Calculationresult calculationresult =
                Calculation(Datas.Where(x => (x.Condition < 4 || x.Condition == 10 || x.Condition == 11 || x.Condition == 12 || x.Condition == 13 || x.Condition == 20 || x.Condition == 21 || x.Condition == 22 || x.Condition == 23)).ToList());
            // Both dictionary set-up calls run before any template cell is rewritten in the sheets
            // below.
            DicInit(calculationresult);
            DicInitForTitle(true);
            // The device of the first remaining record sets the file name. FileMode.Create
            // overwrites a file that already has that name.
            string filepath = Services.Report.Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, Models.Enums.FileFormat.xlsx, patient);
            // The package loads the embedded template and writes the finished workbook to fs when
            // package.Save is called at the end of this block.
            using (FileStream fs = new FileStream(filepath, FileMode.Create))
            using (OfficeOpenXml.ExcelPackage package = new OfficeOpenXml.ExcelPackage(fs, stream))
            {
                #region Datatable
                // Every non-merged, non-empty cell in the used range of the Data sheet's template
                // is passed through App.FR.ReplaceAll. The hide checks then test the template text
                // from before the replacement, ignoring case. Any cell whose text contains "afib",
                // "opp" or "map" is blanked when the matching flag is set. Because the test is a
                // plain substring match, a longer word containing "map" is blanked as well.
                OfficeOpenXml.ExcelWorksheet ws = package.Workbook.Worksheets["Data"];
                OfficeOpenXml.ExcelAddressBase dim = ws.Dimension;
                for (int r = dim.Start.Row; r <= dim.End.Row; r++)
                {
                    for (int c = dim.Start.Column; c <= dim.End.Column; c++)
                    {
                        //忽略合併儲存格
                        if (ws.Cells[r, c].Merge) continue;
                        string s = PrivateFunction.Report.GetRangeText(ws.Cells[r, c]);
                        if (string.IsNullOrEmpty(s)) continue;
                        ws.Cells[r, c].Value = App.FR.ReplaceAll(s);
                        if (HideAFIB && s.ToLower().Contains("afib"))
                            ws.Cells[r, c].Value = "";
                        if (HideOPP && s.ToLower().Contains("opp"))
                            ws.Cells[r, c].Value = "";
                        if (HideMAP && s.ToLower().Contains("map"))
                            ws.Cells[r, c].Value = "";
                    }
                }
                // Merged ranges are skipped in the loop above and handled here once per range.
                // This way each merged header is replaced one time and not once for every cell it
                // spans.
                foreach (string mc in ws.MergedCells)
                {
                    string s = PrivateFunction.Report.GetRangeText(ws.Cells[mc]);
                    if (string.IsNullOrEmpty(s)) continue;
                    ws.Cells[mc].Value = App.FR.ReplaceAll(s);
                }
                // Records with Condition 5 are written to the Pill memo sheet instead of here.
                // With HideError set, rows without a positive SYS are also dropped.
                List<Data> ListTemp;
                if (HideError)
                    ListTemp = Datas.Where(x => x.SYS > 0 && x.Condition != 5).ToList();
                else
                    ListTemp = Datas.Where(x => x.Condition != 5).ToList();
                // Row 1 holds the template header, so record i (counting from 1) goes to row i +
                // 1. A zero value is written as an empty string, so the cell shows blank instead
                // of 0. Date is in Unix seconds and is converted to local time; for example, 0
                // becomes midnight UTC on 1 January 1970, shifted to the local zone.
                for (int i = 1; i <= ListTemp.Count; i++)
                {
                    ws.SetValue(i + 1, 1, DateTimeOffset.FromUnixTimeSeconds(ListTemp[i - 1].Date).ToLocalTime().DateTime);
                    ws.SetValue(i + 1, 2, ListTemp[i - 1].SYS == 0 ? "" : ListTemp[i - 1].SYS);
                    ws.SetValue(i + 1, 3, ListTemp[i - 1].DIA == 0 ? "" : ListTemp[i - 1].DIA);
                    ws.SetValue(i + 1, 4, ListTemp[i - 1].HR == 0 ? "" : ListTemp[i - 1].HR);
                    // Column 5 holds MAP and is controlled by HideOPP. Column 6 holds
                    // MAPbySWformula and is controlled by HideMAP. This matches the HTML table,
                    // where the OPP placeholder shows MAP and the MAP placeholder shows
                    // MAPbySWformula.
                    if (!HideOPP)
                    {
                        ws.SetValue(i + 1, 5, ListTemp[i - 1].MAP == 0 ? "" : ListTemp[i - 1].MAP);
                    }
                    if (!HideMAP)
                    {
                        ws.SetValue(i + 1, 6, ListTemp[i - 1].MAPbySWformula == 0 ? "" : ListTemp[i - 1].MAPbySWformula);
                    }
                    ws.SetValue(i + 1, 7, ListTemp[i - 1].PP == 0 ? "" : ListTemp[i - 1].PP);
                    ws.SetValue(i + 1, 8, ListTemp[i - 1].CSYS == 0 ? "" : ListTemp[i - 1].CSYS);
                    ws.SetValue(i + 1, 9, ListTemp[i - 1].CDIA == 0 ? "" : ListTemp[i - 1].CDIA);
                    ws.SetValue(i + 1, 10, ListTemp[i - 1].CPP == 0 ? "" : ListTemp[i - 1].CPP);
                    // An AFIB value of 1 prints a star. Any other value leaves the cell empty.
                    if (!HideAFIB)
                        ws.SetValue(i + 1, 11, ListTemp[i - 1].AFIB == 1 ? "★" : "");
                    ws.SetValue(i + 1, 12, ListTemp[i - 1].CODE);
                };
                // The date-time format covers only A2:A400, so any rows past 400 keep the default
                // cell format.
                ws.Cells["A2:A400"].Style.Numberformat.Format = $"{App.Settings.General.DateFormat} {App.Settings.General.TimeFormat}";
                // Only columns 11 and 5 are hidden. Column 6 under HideMAP is left empty but stays
                // visible.
                if (HideAFIB)
                    ws.Column(11).Hidden = true;
                if (HideOPP)
                    ws.Column(5).Hidden = true;
                // Column widths are fitted only after all values are written, so the widths
                // reflect the real data and not the template text.
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                //避免有分頁模式干擾自動欄寬
                ws.View.PageLayoutView = false;
                #endregion

                #region MemoTable
                // The Pill memo sheet gets the same template text replacement, without the hide
                // checks. Only the local timestamp of each Condition 5 record is written, in
                // column 1 starting at row 2.
                ws = package.Workbook.Worksheets["Pill memo"];
                dim = ws.Dimension;
                for (int r = dim.Start.Row; r <= dim.End.Row; r++)
                {
                    for (int c = dim.Start.Column; c <= dim.End.Column; c++)
                    {
                        //忽略合併儲存格
                        if (ws.Cells[r, c].Merge) continue;
                        string s = PrivateFunction.Report.GetRangeText(ws.Cells[r, c]);
                        if (string.IsNullOrEmpty(s)) continue;
                        ws.Cells[r, c].Value = App.FR.ReplaceAll(s);
                    }
                }
                foreach (string mc in ws.MergedCells)
                {
                    string s = PrivateFunction.Report.GetRangeText(ws.Cells[mc]);
                    if (string.IsNullOrEmpty(s)) continue;
                    ws.Cells[mc].Value = App.FR.ReplaceAll(s);
                }
                List<Data> ListTemp1 = Datas.Where(x => x.Condition == 5).ToList();
                for (int i = 1; i <= ListTemp1.Count; i++)
                {
                    ws.SetValue(i + 1, 1, DateTimeOffset.FromUnixTimeSeconds(ListTemp1[i - 1].Date).ToLocalTime().DateTime);
                };
                ws.Cells["A2:A400"].Style.Numberformat.Format = $"{App.Settings.General.DateFormat} {App.Settings.General.TimeFormat}";
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                //避免有分頁模式干擾自動欄寬
                ws.View.PageLayoutView = false;
                #endregion

                #region Summary
                // Summary cells go through ReplaceString first and then App.FR.ReplaceAll. The
                // same case-insensitive blanking applies, again tested on the original template
                // text.
                ws = package.Workbook.Worksheets["Summary"];
                dim = ws.Dimension;
                for (int r = dim.Start.Row; r <= dim.End.Row; r++)
                {
                    for (int c = dim.Start.Column; c <= dim.End.Column; c++)
                    {
                        //忽略合併儲存格
                        if (ws.Cells[r, c].Merge) continue;
                        string s = PrivateFunction.Report.GetRangeText(ws.Cells[r, c]);
                        if (string.IsNullOrEmpty(s)) continue;
                        ws.Cells[r, c].Value = App.FR.ReplaceAll(ReplaceString(s));
                        if (HideAFIB && s.ToLower().Contains("afib"))
                            ws.Cells[r, c].Value = "";
                        if (HideOPP && s.ToLower().Contains("opp"))
                            ws.Cells[r, c].Value = "";
                        if (HideMAP && s.ToLower().Contains("map"))
                            ws.Cells[r, c].Value = "";
                    }
                }
                // Merged ranges carry the {@Logo@} and {@Chart@} placeholders, which become
                // pictures. Any other text is replaced and kept by the continue in the default
                // case. After a picture is placed, the break falls through to the statement that
                // clears the placeholder text from the range.
                foreach (string mc in ws.MergedCells)
                {
                    string s = PrivateFunction.Report.GetRangeText(ws.Cells[mc]);
                    if (string.IsNullOrEmpty(s)) continue;
                    switch (s)
                    {
                        case "{@Logo@}":
                            // A blank logo path or a missing file leaves the range empty and adds
                            // no picture.
                            if (string.IsNullOrWhiteSpace(App.Settings.Report.LogoPath) || !File.Exists(App.Settings.Report.LogoPath))
                            {
                                ws.Cells[mc].Value = "";
                                continue;
                            }
                            try
                            {
                                // The logo is scaled so that its longer side is 170 pixels. For
                                // example, a 340×170 image gives a zoomrate of 0.5 and is placed
                                // at 170×85. SetPosition counts rows and columns from zero, hence
                                // the -1. Any exception while the image is loaded or added clears
                                // the range instead.
                                System.Drawing.Image img = System.Drawing.Image.FromFile(App.Settings.Report.LogoPath);
                                OfficeOpenXml.Drawing.ExcelPicture pic_Logo = ws.Drawings.AddPicture("Logo", img);
                                pic_Logo.SetPosition(ws.Cells[mc].Start.Row - 1, 0, ws.Cells[mc].Start.Column - 1, 0);
                                double zoomrate = 170.0 / Math.Max(img.Width, img.Height);
                                pic_Logo.SetSize((int)(img.Width * zoomrate), (int)(img.Height * zoomrate));
                            }
                            catch
                            {
                                ws.Cells[mc].Value = "";
                                continue;
                            }
                            break;
                        case "{@Chart@}":
                            // FirstTime is the local time of the first record with a positive SYS.
                            // GetChartVales uses it to fill the chart collections before MakeChart
                            // draws the SYS, DIA and HR series into a fixed 550×550 picture.
                            DateTime
                                FirstTime = DateTimeOffset.FromUnixTimeSeconds(Datas.First(x => x.SYS > 0).Date).LocalDateTime;
                            GetChartVales(FirstTime);
                            System.Drawing.Image image = MakeChart(
                                FirstTime,
                                ChartValues_SYS,
                                ChartValues_DIA,
                                ChartValues_HR);
                            OfficeOpenXml.Drawing.ExcelPicture pic_Chart = ws.Drawings.AddPicture("Chart", image);
                            pic_Chart.SetPosition(ws.Cells[mc].Start.Row - 1, 0, ws.Cells[mc].Start.Column - 1, 0);
                            pic_Chart.SetSize(550, 550);
                            break;
                        default:
                            ws.Cells[mc].Value = App.FR.ReplaceAll(ReplaceString(s));
                            continue;
                    }
                    //刪除變數
                    ws.Cells[mc].Value = "";
                }

                //避免有分頁模式干擾自動欄寬
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                ws.View.PageLayoutView = false;
                #endregion

                package.Save();
            }

            // Setting Cursor to null returns the page to its inherited cursor before the user is
            // asked about opening the folder.
            Cursor = null;
            PrivateFunction.Report.AskOpenfolder(filepath);
        }
        #endregion

        #region GetTableBody
        /// <summary>
        /// Builds HTML table rows from TableTemplate: one date header row each time the day of the
        /// month changes, plus one row per record. The rows are grouped into strings, one string
        /// per column slot. The first element of the result is the first page's column array, and
        /// each later element is a full or partly filled page. Example with PDFType 0, Column 2 and
        /// 30 rows per first-page column: rows 1–30 go to BodyFirstPage[0] and rows 31–60 to
        /// BodyFirstPage[1]. After that, every 60 rows fill one Tbody slot, and every 120 rows
        /// complete a page.
        /// </summary>
        private List<string[]> GetTableBody(string TableTemplate, int Column, int ItemCount_FirstPage_OneRow, int PDFType)
        {
            // sb is shared page state. It is cleared here so text left over from an earlier call
            // does not end up in the first column.
            sb.Clear();
            List<string[]> ListTBody = new List<string[]>();
            int ItemCount_OneRow;
            // PDFType 1 overrides the caller's arguments: 24 rows per column on every page and a
            // single column. Any other value keeps the caller's first-page count and uses 60 rows
            // for later columns.
            switch (PDFType)
            {
                case 1:
                    ItemCount_OneRow = 24;
                    ItemCount_FirstPage_OneRow = 24;
                    Column = 1;
                    break;
                default:
                case 0:
                    ItemCount_OneRow = 60;
                    break;
            }
            int Count = 0;
            string[] BodyFirstPage = new string[Column];
            string[] Tbody = new string[Column];

            // Day starts at 0, which never equals a day of the month (1–31), so the first record
            // always emits a header. v counts rows on the first page. Once v reaches the page
            // capacity it stops growing, and Count takes over for the later pages.
            int Day = 0;
            float v = 0;
            foreach (Data data in Datas)
            {
                // This skip uses the HideErrorMessage setting, not the HideError flag. Records
                // without a positive SYS are dropped unless their Condition is 5.
                if (App.Settings.Report.HideErrorMessage && data.SYS <= 0 && data.Condition != 5) continue;
                DateTimeOffset dateTime = DateTimeOffset.FromUnixTimeSeconds(data.Date).ToLocalTime();
                if (Day != dateTime.Day)
                {
                    // In a date header row, the date cell gets colspan 4, and every value cell
                    // gets the d-none class and empty content.
                    sb.Append(TableTemplate
                      .Replace("{@DateTimeAddenRule@}", "colspan=\"4\"")
                      .Replace("{@DateTime@}", dateTime.GetFormatedDateString())
                      .Replace("{@SYS_Class@}", "d-none")
                      .Replace("{@SYS@}", "")
                      .Replace("{@DIA_Class@}", "d-none")
                      .Replace("{@DIA@}", "")
                      .Replace("{@HR_Class@}", "d-none")
                      .Replace("{@HR@}", "")
                      .Replace("{@PP_Class@}", "d-none")
                      .Replace("{@PP@}", "")
                      .Replace("{@MAP_Class@}", "d-none")
                      .Replace("{@MAP@}", "")
                      .Replace("{@OPP_Class@}", "d-none")
                      .Replace("{@OPP@}", "")
                      .Replace("{@cSYS_Class@}", "d-none")
                      .Replace("{@cSYS@}", "")
                      .Replace("{@cDIA_Class@}", "d-none")
                      .Replace("{@cDIA@}", "")
                      .Replace("{@cPP_Class@}", "d-none")
                      .Replace("{@cPP@}", "")
                      .Replace("{@AFIB_Class@}", "d-none")
                      .Replace("{@AFIB@}", "")
                      .Replace("{@CODE@}", "")
                      .Replace("{@NOTE@}", ""));
                    // A header row uses one row slot, exactly like a data row, so each day
                    // boundary takes up space in the column.
                    if (v != ItemCount_FirstPage_OneRow * Column)
                    {
                        if (++v % ItemCount_FirstPage_OneRow == 0)
                        {
                            // With 30 rows per column, v = 30 stores into slot 0 and v = 60 into
                            // slot 1.
                            BodyFirstPage[(int)(v / ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
                            sb.Clear();
                        }
                    }
                    else
                    {
                        if (++Count % ItemCount_OneRow == 0)
                        {
                            Tbody[Count / ItemCount_OneRow - 1] = sb.ToString();
                            sb.Clear();
                            // When all Column slots of a later page are filled, that array is
                            // added to the list and a fresh array is started.
                            if (Count == ItemCount_OneRow * Column)
                            {
                                Count = 0;
                                ListTBody.Add(Tbody);
                                Tbody = new string[Column];
                            }
                        }
                    }
                    Day = dateTime.Day;
                }
                // SYS and DIA at or above the patient's day or night limit get the text-danger
                // class. For example, with DaySYS 135, a daytime reading of 135 is marked.
                bool isDaytime = IsDay(dateTime.Hour);
                sb.Append(TableTemplate.Replace(
                    "{@DateTime@}", dateTime.GetFormatedTimeString())
                  .Replace("{@SYS_Class@}", data.SYS >= (isDaytime ? patient.DaySYS : patient.NightSYS) ? "text-danger" : "")
                  .Replace("{@SYS@}", PrivateFunction.Report.ValueToString(data.SYS, ""))
                  .Replace("{@DIA_Class@}", data.DIA >= (isDaytime ? patient.DayDIA : patient.NightDIA) ? "text-danger" : "")
                  .Replace("{@DIA@}", PrivateFunction.Report.ValueToString(data.DIA, ""))
                  .Replace("{@HR_Class@}", "")
                  .Replace("{@HR@}", PrivateFunction.Report.ValueToString(data.HR, ""))
                  .Replace("{@PP_Class@}", "")
                  .Replace("{@PP@}", PrivateFunction.Report.ValueToString(data.PP, ""))
                  .Replace("{@MAP_Class@}", "")
                  .Replace("{@MAP@}", PrivateFunction.Report.ValueToString(data.MAPbySWformula, ""))
                  .Replace("{@OPP_Class@}", "")
                  .Replace("{@OPP@}", PrivateFunction.Report.ValueToString(data.MAP, ""))
                  .Replace("{@cSYS_Class@}", "")
                  .Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(data.CSYS, ""))
                  .Replace("{@cDIA_Class@}", "")
                  .Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(data.CDIA, ""))
                  .Replace("{@cPP_Class@}", "")
                  .Replace("{@cPP@}", PrivateFunction.Report.ValueToString(data.CPP, ""))
                  .Replace("{@AFIB_Class@}", "")
                  .Replace("{@AFIB@}", data.AFIB == 1 ? "★" : " ")
                  .Replace("{@CODE@}", data.CODE)
                  .Replace("{@NOTE@}", PrivateFunction.GetNoteFromCode(data.CODE)));
                // This is the same row accounting as the header branch above, applied to the
                // record's own row.
                if (v != ItemCount_FirstPage_OneRow * Column)
                {
                    if (++v % ItemCount_FirstPage_OneRow == 0)
                    {
                        BodyFirstPage[(int)(v / ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
                        sb.Clear();
                    }
                }
                else
                {
                    if (++Count % ItemCount_OneRow == 0)
                    {
                        Tbody[Count / ItemCount_OneRow - 1] = sb.ToString();
                        sb.Clear();
                        if (Count == ItemCount_OneRow * Column)
                        {
                            Count = 0;
                            ListTBody.Add(Tbody);
                            Tbody = new string[Column];
                        }
                    }
                }
            }
            // Rows still in sb after the loop go to the next first-page slot. For example, with 30
            // rows per column and v = 45, they go to slot 1. This step is skipped once the first
            // page is full.
            if (v != ItemCount_FirstPage_OneRow * Column)
            {
                BodyFirstPage[(int)(v / ItemCount_FirstPage_OneRow)] = sb.ToString();
                sb.Clear();
            }
            // A partly filled later column is stored in the next Tbody slot. Below, the page is
            // added only if at least one of its slots holds text.
            if (Count % ItemCount_OneRow != 0)
            {
                Tbody[Count / ItemCount_OneRow] = sb.ToString();
                sb.Clear();
            }
            for (int i = 0; i < Column; i++)
            {
                if (!string.IsNullOrEmpty(Tbody[i]))
                {
                    ListTBody.Add(Tbody);
                    break;
                }
            }
            // The first page is always inserted at index 0, so the result holds at least one
            // element even when no record was written.
            ListTBody.Insert(0, BodyFirstPage);
            return ListTBody;
        }
        #endregion

        #region GetChartVales
        /// <summary>
        /// Clears and refills the five chart collections from Datas. Once the first point is
        /// accepted, a cutoff of FirstTime plus 27 hours is fixed, and later records are skipped.
        /// For example, FirstTime 08:00 on day 1 gives a cutoff of 11:00 on day 2. Both sides of
        /// the comparison are local-time ticks.
        /// </summary>
        private void GetChartVales(DateTime FirstTime)
        {
            ChartValues_SYS.Clear();
            ChartValues_DIA.Clear();
            ChartValues_HR.Clear();
            ChartValues_cSYS.Clear();
            ChartValues_cDIA.Clear();
            long EndTime = 0;

            foreach (Data data in Datas)
            {
                if (App.Settings.Report.HideErrorMessage && data.SYS <= 0 && data.Condition != 5) continue;
                DateTimeOffset dateTime = DateTimeOffset.FromUnixTimeSeconds(data.Date).ToLocalTime();
                // With HideError set, a zero SYS is also skipped here.
                if (data.SYS == 0 && HideError) continue;
                if (ChartValues_SYS.Count > 0)
                {
                    if (EndTime == 0) EndTime = FirstTime.AddHours(27).Ticks;
                    if (dateTime.DateTime.Ticks > EndTime)
                    {
                        continue;
                    }
                }
                // This accepts the same Condition set that GenerateXLSX passes to Calculation, and
                // it drops records without a positive SYS.
                if (data.Condition >= 4 && data.Condition != 10 && data.Condition != 11 && data.Condition != 12 && data.Condition != 13 && data.Condition != 20 && data.Condition != 21 && data.Condition != 22 && data.Condition != 23 ||
                    data.SYS <= 0) continue;
                ChartValues_SYS.Add(new DateTimePoint(dateTime.DateTime, data.SYS == 0 ? double.NaN : data.SYS));
                // A zero DIA, HR, CSYS or CDIA becomes NaN, so the value is not plotted as 0.
                ChartValues_DIA.Add(new DateTimePoint(dateTime.DateTime, data.DIA == 0 ? double.NaN : data.DIA));
                // An HR flagged with AFIB = 1 is stored with 500 added unless HideAFIB is set; for
                // example, 72 becomes 572.
                ChartValues_HR.Add(new DateTimePoint(dateTime.DateTime, data.HR == 0 ? double.NaN : (data.AFIB == 1 && !HideAFIB ? data.HR + 500 : data.HR)));
                ChartValues_cSYS.Add(new DateTimePoint(dateTime.DateTime, data.CSYS == 0 ? double.NaN : data.CSYS));
                ChartValues_cDIA.Add(new DateTimePoint(dateTime.DateTime, data.CDIA == 0 ? double.NaN : data.CDIA));
            }
        }
        #endregion

        #region IsDay
        /// <summary>
        /// Only the first record's AsleepTime and AwakeTime are used. When asleep is later than
        /// awake (awake 7, asleep 22), the day runs from 7 up to but not including 22. Otherwise
        /// the day wraps past midnight (asleep 2, awake 10: hours before 2 or from 10 on). If the
        /// two hours are equal, every hour counts as day.
        /// </summary>
        private bool IsDay(int Hour)
        {
            if (Datas[0].AsleepTime > Datas[0].AwakeTime)
            {
                return Hour < Datas[0].AsleepTime && Hour >= Datas[0].AwakeTime;
            }
            else
            {
                return Hour < Datas[0].AsleepTime || Hour >= Datas[0].AwakeTime;
            }
        }
        #endregion

        /// <summary>
        /// SelectionChanged is a routed event, so marking it handled stops it from reaching
        /// handlers on parent elements.
        /// </summary>
        private void Cobobox_SelectedChange(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        public partial class Calculationresult
        {
            /// <summary>
            /// Holds the values returned by Calculation, which GenerateXLSX passes on to DicInit.
            /// The AFIB count is an int and its companion AFIBP is a float, while every other
            /// member is a double.
            /// </summary>
            public double AverageDaySYS { get; set; }
            public double AverageNightSYS { get; set; }
            public double AverageDayDIA { get; set; }
            public double AverageNightDIA { get; set; }
            public double Night_time_Dip_SYS { get; set; }
            public double Night_time_Dip_DIA { get; set; }
            public double ABP_24h_SYS { get; set; }
            public double ABP_24h_DIA { get; set; }
            public double ABP_24h_HR { get; set; }
            public double ABP_24h_MAP { get; set; }
            public double ABP_24h_OPP { get; set; }
            public double ABP_24h_PP { get; set; }
            public double ABP_24h_cSYS { get; set; }
            public double ABP_24h_cDIA { get; set; }
            public double ABP_24h_cPP { get; set; }
            public int ABP_24h_AFIB { get; set; }
            public float ABP_24h_AFIBP { get; set; }
            public double ABP_24h_SYS_SD { get; set; }
            public double ABP_24h_DIA_SD { get; set; }
            public double ABP_24h_HR_SD { get; set; }
            public double ABP_24h_cSYS_SD { get; set; }
            public double ABP_24h_cDIA_SD { get; set; }
            public double ABP_24h_SYS_CV { get; set; }
            public double ABP_24h_DIA_CV { get; set; }
            public double ABP_24h_HR_CV { get; set; }
            public double ABP_24h_cSYS_CV { get; set; }
            public double ABP_24h_cDIA_CV { get; set; }
            public double ABP_Awake_SYS { get; set; }
            public double ABP_Awake_DIA { get; set; }
            public double ABP_Awake_HR { get; set; }
            public double ABP_Awake_MAP { get; set; }
            public double ABP_Awake_OPP { get; set; }
            public double ABP_Awake_PP { get; set; }
            public double ABP_Awake_cSYS { get; set; }
            public double ABP_Awake_cDIA { get; set; }
            public double ABP_Awake_cPP { get; set; }
            public int ABP_Awake_AFIB { get; set; }
            public float ABP_Awake_AFIBP { get; set; }
            public double ABP_Awake_SYS_SD { get; set; }
            public double ABP_Awake_DIA_SD { get; set; }
            public double ABP_Awake_HR_SD { get; set; }
            public double ABP_Awake_cSYS_SD { get; set; }
            public double ABP_Awake_cDIA_SD { get; set; }
        }

        #region GenerateHL7FHIR
        /// <summary>
        /// Replaces Datas with only the records that are not excluded and have a positive SYS, so
        /// later exports on this page see the same shortened list. When Physician is null, a new
        /// Physician is passed to the bundle writer instead.
        /// </summary>
        private async void GenerateHL7FHIR()
        {
            Datas = Datas.Where(x => x.Exclude == false && x.SYS > 0).ToList();
            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                Windows.MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            // The bundle writer of Report_Type4 saves to its one fixed path, which is opened here.
            Report_Type4.WriteResourceBundleCollection(Datas, patient, Physician ?? new Physician());
            await Task.Delay(20);

            // This path is opened only after the bundle writer has returned.
            string filepath = "C:\\vallerix\\BundleResourceCollectionVascular.xml";
            PrivateFunction.Report.AskOpenfolder(filepath);
        }
        #endregion

        #region static variable
        /// <summary>
        /// These fields are static, so their values are shared by every Report_Type1 instance for
        /// as long as the process runs.
        /// </summary>
        static string PractitionerUUID = "";
        static string ObsvBPUUID = "";
        static string ObsvHRUUID = "";
        static string DeviceUUID = "";
        static string PatUUID = "";
        public static JsonSettings Settings { get; set; } = new JsonSettings();
        #endregion
    }
}
