/*
 * Builds task-list worksheets in an application's active workbook, choosing a sheet name that
 * Excel accepts and that no sheet there already uses.
 */
using System;
using System.Collections.Generic;
using SPACommon;
using Excel = Microsoft.Office.Interop.Excel;

namespace SPAInternal
{
    public class ReportUtils
    {
        private const int MaxSheetNameLength = 31;

        /// <summary>
        /// Adds a sheet listing the tasks after the last sheet of the active workbook. The name drops
        /// the characters Excel forbids, is cut to 31 characters and gets a number when taken.
        /// </summary>
        public Excel.Worksheet CreateExcelTaskWorksheet(Excel._Application app, List<TaskInformation> tasks, string name)
        {
            Excel.Workbook workbook = app.ActiveWorkbook;
            // Splitting on the forbidden characters and joining the pieces drops them, so "Q1:
            // [draft]" becomes "Q1 draft".
            string baseName = String.Concat(name.Split('[', ']', ':', '*', '?', '/', '\\'));
            if (baseName.Length > MaxSheetNameLength)
            {
                baseName = baseName.Substring(0, MaxSheetNameLength);
            }
            string sheetName = baseName;
            // Numbering starts at 2, so the first clash gives "Name (2)". The suffix is cut from
            // baseName, so each try stays within 31 characters: a taken 31-character name becomes
            // its first 27 characters plus " (2)".
            for (int n = 2; SheetExists(workbook, sheetName); n++)
            {
                string suffix = " (" + n + ")";
                sheetName = baseName.Substring(0, Math.Min(baseName.Length, MaxSheetNameLength - suffix.Length)) + suffix;
            }

            // The After argument is the current last sheet, so the new sheet goes at the end.
            Excel.Worksheet ws = workbook.Worksheets.Add(Type.Missing, workbook.Worksheets[workbook.Worksheets.Count], Type.Missing, Type.Missing) as Excel.Worksheet;
            ws.Name = sheetName;
            (ws.Cells[1, 1] as Excel.Range).Value2 = "Unique ID";
            (ws.Cells[1, 2] as Excel.Range).Value2 = "Name";
            // Row 1 holds the headers, so an empty task list leaves only them.
            int row = 2;
            foreach (TaskInformation task in tasks)
            {
                (ws.Cells[row, 1] as Excel.Range).Value2 = task.UniqueIdentifier;
                (ws.Cells[row, 2] as Excel.Range).Value2 = task.Name;
                row++;
            }
            return ws;
        }

        private static bool SheetExists(Excel.Workbook workbook, string sheetName)
        {
            foreach (Excel.Worksheet sheet in workbook.Worksheets)
            {
                if (String.Equals(sheet.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
