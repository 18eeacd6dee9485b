/*
 * Extension methods over EPPlus worksheets. They find a column by matching a header cell's text in
 * a given row, and take that column's cells from a row range, optionally skipping the header. They
 * also copy a range and return the destination's bounds as a (fromRow, fromCol, toRow, toCol)
 * tuple.
 */
using OfficeOpenXml;
using System;
using System.Linq;

namespace BriveLix.Services
{
    /// <summary>
    /// Epplusの拡張機能。(範囲の取得や、列名からの取得など)
    /// </summary>
    public static class EpplusExtensions
    {
        public static int GetColumnNumByName(this ExcelWorksheet ws, string columnName, int row = 1)
        {
            if (ws == null) throw new ArgumentNullException(nameof(ws));
            // Scans the cells of the whole row and returns the column of the first cell whose text
            // equals columnName, or -1 when none matches.
            return ws.Cells[$"{row}:{row}"]
                   .FirstOrDefault(c => c.Value.ToString() == columnName)?
                   .Start.Column ?? -1;
        }

        public static ExcelRange GetColumnByName(this ExcelWorksheet ws, string columnName, (int fromRow, int fromCol, int toRow, int toCol) range, bool exceptHead = true)
        {
            if (ws == null) throw new ArgumentNullException(nameof(ws));
            int colIndex = ws.GetColumnNumByName(columnName, range.fromRow);
            if (colIndex == -1) return null;
            // The header row is range.fromRow, so with exceptHead a range from row 1 to 10 yields
            // rows 2 to 10 of the found column.
            return ws.Cells[range.fromRow + (exceptHead ? 1 : 0), colIndex, range.toRow, colIndex];
        }

        public static (int fromRow, int fromCol, int toRow, int toCol) CopyTo(this ExcelRangeBase excelRangeBase, ExcelRangeBase Destination)
        {
            excelRangeBase.Copy(Destination);
            var sourceRange = (ExcelRange)excelRangeBase;
            // The bounds keep the source's size, so a source A1:C4 copied to E10 returns (10, 5,
            // 13, 7).
            return (Destination.Start.Row, Destination.Start.Column, Destination.Start.Row + sourceRange.End.Row - sourceRange.Start.Row, Destination.Start.Column + sourceRange.End.Column - sourceRange.Start.Column);
        }
    }
}
