/*
 * Builds report output paths and fills Excel report templates. GenerateFileName creates the
 * patient's folder under the configured report folder and picks the first unused name from
 * GenerateFilename, adding a counter when needed. GenerateAnonymFile picks an Anonym file that can
 * be opened exclusively. UpdateTemplateText rewrites the text of the Report worksheet through
 * ReplaceString, which swaps each {@...@} placeholder for its dictionary value using one shared
 * static StringBuilder.
 */
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using TuesPechkin;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Windows;

namespace BriveLix.Services.Report
{
    public class Tools
    {
        public static string anonymousPDFPath = @"C:\Vallerix\Anonym.pdf";

        /// <summary>
        /// 生成一個不存在的檔案路徑，格式: AA_Device_YYYY-MM-DD_hh_mm__()
        /// </summary>
        /// <param name="device">Device name</param>
        /// <param name="format">File format</param>
        /// <param name="patient">Patient</param>
        /// <returns></returns>
        public static string GenerateFileName(ConnectionHelper.DeviceEnum device, FileFormat format, Patient patient)
        {
            //filename:
            //ID_Device_YYYY-MM-DD_hh_mm
            if (!Directory.Exists(Path.Combine(App.Settings.Report.CustomizeFolderPathjs, patient.ID)))
                Directory.CreateDirectory(Path.Combine(App.Settings.Report.CustomizeFolderPathjs, patient.ID));//If not existed, create a new one
            string path;
            // Tries the undecorated name first; if that file exists, a counter i = 1, 2, ... is
            // appended as _(i) until a free path is found.
            path = Path.Combine(App.Settings.Report.CustomizeFolderPathjs, patient.ID, GenerateFilename(0, patient, device, format));
            if (File.Exists(path))
            {
                int i = 1;
                while (true)
                {
                    path = Path.Combine(App.Settings.Report.CustomizeFolderPathjs, patient.ID, GenerateFilename(i, patient, device, format));
                    if (!File.Exists(path))
                    {
                        break;
                    }
                    else { i++; }
                }
            }
            return path;
        }

        public static string GenerateAnonymFile(FileFormat format, Patient patient)
        {
            var folder = Path.Combine(App.Settings.Report.CustomizeFolderPathjs, patient.ID);
            var name = "Anonym";
            var filename = $"{name}.{format.ToString()}";
            var path = Path.Combine(folder, filename);
            // An existing Anonym file is kept when it can be opened with FileShare.None; an
            // alternate name is sought only when that open throws IOException, as when another
            // program holds the file.
            if (File.Exists(path))
            {
                int index = 1;
                try
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    { }
                }
                catch (IOException)
                {
                    // GetNextIdx returns 1 to 5 for a usable Anonym_n file, or 99 when all five
                    // are held; in that case the literal "OV5" is returned in place of a path.
                    var idx = GetNextIdx(index);
                    if (idx <= 5)
                    {
                        var newFilename = $"{name}_{idx}.{format.ToString()}";
                        path = Path.Combine(folder, newFilename);
                    }
                    else
                    {
                        path = "OV5";
                    }
                }
            }

            return path;

            int GetNextIdx(int index)
            {
                // Scans Anonym_1 to Anonym_5 in order and returns the first that is missing or can
                // be opened exclusively. A held file sets idx to 99 and the scan goes on, so 99
                // survives only if every slot is held. Example: Anonym_1 held and Anonym_2 missing
                // gives 2.
                int idx = 0;
                for (int i = 1; i < 6; i++)
                {
                    var newFilename = $"{name}_{i}.{format.ToString()}";
                    var newPath = Path.Combine(folder, newFilename);
                    if (File.Exists(newPath))
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(newPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                            {
                                idx = i;
                                i = 99;
                                return idx;
                            }
                        }
                        catch (IOException)
                        {
                            idx = 99;
                        }
                    }
                    else
                    {
                        idx = i;
                        i = 99;
                        return idx;
                    }
                }
                return idx;
            }
        }

        /// <summary>
        /// 將該字典的內容做取代
        /// 請指定excelpackage的Template worksheet 
        /// </summary>
        public static void UpdateTemplateText(ExcelPackage package, Dictionary<string, string> dictionary)
        {
            // The template must contain a worksheet named Report; the scan covers its Dimension,
            // the used range.
            ExcelWorksheet wsReport = package.Workbook.Worksheets["Report"];
            ExcelAddressBase address = wsReport.Dimension;
            for (int row = address.Start.Row; row <= address.End.Row; row++)
            {
                for (int col = address.Start.Column; col <= address.End.Column; col++)
                {
                    // Merged cells are skipped here and handled as whole ranges in the loop below,
                    // so a placeholder inside a merge is replaced once.
                    if (wsReport.Cells[row, col].Merge == true)
                        continue;
                    string i = PrivateFunction.Report.GetRangeText(wsReport.Cells[row, col]);
                    if (i == null || i == "")
                        continue;
                    // Placeholder replacement runs first, then App.FR.ReplaceAll is applied to its
                    // result.
                    wsReport.Cells[row, col].Value = App.FR.ReplaceAll(ReplaceString(dictionary, i));
                }
            }

            foreach (var i in wsReport.MergedCells)
            {
                string range = PrivateFunction.Report.GetRangeText(wsReport.Cells[i]);
                if (range == null || range == "")
                    continue;
                // A range whose whole text is {@Logo@} receives the logo picture at its top-left
                // cell. The text is cleared whether the picture is added, the file is missing or
                // loading throws.
                if (range == "{@Logo@}")//add logo
                {
                    if (string.IsNullOrWhiteSpace(App.Settings.Report.LogoPath) || !File.Exists(App.Settings.Report.LogoPath))
                    {
                        wsReport.Cells[i].Value = "";
                    }
                    else
                    {
                        try
                        {
                            var image = System.Drawing.Image.FromFile(App.Settings.Report.LogoPath);
                            var xlPic = wsReport.Drawings.AddPicture("Logo", image);
                            // SetPosition takes zero-based row and column, hence the minus one on
                            // EPPlus's one-based addresses.
                            xlPic.SetPosition(wsReport.Cells[i].Start.Row - 1, 0, wsReport.Cells[i].Start.Column - 1, 0);
                            // 控制logo最大尺寸
                            double zoom = 170.0 / (Math.Max(image.Width, image.Height));
                            // The longer side is scaled to 170 pixels with the aspect ratio kept:
                            // a 340 by 170 image gives zoom 0.5 and a size of 170 by 85.
                            xlPic.SetSize((int)(image.Width * zoom), (int)(image.Height * zoom));
                        }
                        catch
                        {
                            wsReport.Cells[i].Value = ""; ;
                        }
                        wsReport.Cells[i].Value = "";
                    }
                }
                else
                    wsReport.Cells[i].Value = App.FR.ReplaceAll(ReplaceString(dictionary, range));
                //判斷是否為整數
                if (wsReport.Cells[i].Value is object[,])
                {
                    // A merged range's Value comes back as a two-dimensional array. When its first
                    // element is text that parses as an integer, such as "12", the range is stored
                    // as the number 12 so Excel treats it as numeric.
                    if ((wsReport.Cells[i].Value as object[,])[0, 0] is string)
                    {
                        if (int.TryParse((string)(wsReport.Cells[i].Value as object[,])[0, 0], out int tryInt))
                        {
                            wsReport.Cells[i].Value = tryInt;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// 將該字典的內容做取代
        /// </summary>
        public static string ReplaceString(Dictionary<string, string> dictionary, string str)
        {
            // An empty dictionary is rejected even when the string contains no placeholders.
            if (dictionary.Count == 0)
                throw new ArgumentOutOfRangeException("dictionary", "dictionary is empty");
            sb.Clear();
            int start = 0;
            int i = 0;
            int j = 0;
            // Copies the text between placeholders and swaps each {@...@} token for its value;
            // dictionary keys include the braces, and unknown tokens are kept as written. Trace
            // for "ID: {@ID@} end" with {@ID@} mapped to A1: i = 4 and j = 8, so "ID: " is copied
            // and the six-character token becomes A1. Start then moves to 10, the next search
            // finds nothing, and " end" is appended, giving "ID: A1 end".
            while (i != -1)
            {
                i = str.IndexOf("{@", start);
                if (i >= 0)
                {
                    j = str.IndexOf("@}", i);
                    sb.Append(str.Substring(start, i - start));
                    string replace = str.Substring(i, j - i + 2);
                    if (dictionary.ContainsKey(replace))
                        sb.Append(dictionary[str.Substring(i, j - i + 2)]);
                    else
                        sb.Append(replace);
                    start = j + 2;
                }
                else
                    sb.Append(str.Substring(Math.Min(start, str.Length)));
            }
            return sb.ToString();
        }


        /// <summary>
        /// Shared by every ReplaceString call and cleared at its start; the result is copied out
        /// with ToString before the method returns.
        /// </summary>
        static StringBuilder sb = new StringBuilder();


        private static string GenerateFilename(int id, Patient patient, ConnectionHelper.DeviceEnum device, FileFormat format)
        {          
            // The name is ID_device_timestamp. The time format's :ss is dropped and every colon in
            // the combined format becomes an underscore, so date format yyyy-MM-dd and time format
            // HH:mm:ss give the pattern yyyy-MM-dd_HH_mm. A nonzero id adds _(id) before the
            // extension.
            if (id == 0)
                return $"{patient.ID}_{ConnectionHelper.DeviceDictionary[(int)device]}_{DateTime.Now.ToString($"{App.Settings.General.DateFormat}_{App.Settings.General.TimeFormat.Replace(":ss", "")}".Replace(":", "_"))}.{format.ToString()}";
            else
                return $"{patient.ID}_{ConnectionHelper.DeviceDictionary[(int)device]}_{DateTime.Now.ToString($"{App.Settings.General.DateFormat}_{App.Settings.General.TimeFormat.Replace(":ss", "")}".Replace(":", "_"))}_({id}).{format.ToString()}";
        }
    }
    
}
