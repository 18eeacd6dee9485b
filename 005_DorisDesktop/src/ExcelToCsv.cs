using MiniExcelLibs;
using System;
using System.IO;

namespace DorisDesktop
{
    /// <summary>
    /// converts an excel file to a tempraroy csv file in temp folder, returns its path
    /// </summary>
    public static class ExcelToCsv
    {
        
        /// <summary>
        /// Old tmpcsv_ files are cleared first, so the path returned by an earlier call stops being
        /// valid once this runs again.
        /// </summary>
        public static string ConvertExcelToCsv(string excelfn) {
            RemoveTmpFiles();
            var tempPath = Path.Combine(Path.GetTempPath(), "tmpcsv_" + System.Guid.NewGuid().ToString() + ".csv");
            MiniExcel.ConvertXlsxToCsv(excelfn, tempPath);
            return tempPath;
        }
        public static void RemoveTmpFiles()
        {
            string[] files = System.IO.Directory.GetFiles(Path.GetTempPath(), "tmpcsv_*");
            foreach (string file in files)
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch { }
            }
        }
    }
}
