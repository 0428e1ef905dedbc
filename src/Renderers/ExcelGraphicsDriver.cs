using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using SPACommon;
using SPAInternal;
using SPACommon.Objects;
using System.Threading;
using System.Globalization;

namespace Renderers
{
    public class ExcelGraphicsDriver : IOutputRenderer
    {
        String fileName="";
        String outputDirectory="";
        String sheetName="";
        Microsoft.Office.Interop.Excel._Application app;
        object missing = System.Type.Missing;
        object otrue = true;
        object ofalse = false;
        String outputFileName = "";
        String lastError = "";
        bool createTaskSheet = false;
        SPAInternal.ReportUtils reportUtils = new ReportUtils();
        
        /// <summary>
        /// Events
        /// </summary>
        public event OutputRequestDelegate OutputRequest;

        /// <summary>
        /// If the last call returning an error, this will hold the error message
        /// </summary>
        public string LastError
        {
            get { return lastError; }
        }

        /// <summary>
        /// A 64x64 pixel full color image that will be displayed for this renderer in the main display list
        /// </summary>
        public string ImageFileName
        {
            get { return "Excel-64.png"; }
        }

        /// <summary>
        /// A 32x32 pixel full color image that will be displayed for this renderer in the renderer context menu
        /// </summary>
        public string SmallImageFileName
        {
            get { return "excel-icon.png"; }
        }

        /// <summary>
        /// A string value for the name of this renderer
        /// </summary>
        public string RendererName
        {
            get { return "Excel"; }
        }

        /// <summary>
        /// Author name information
        /// </summary>
        public string Author
        {
            get { return Globals.Author; }
        }

        /// <summary>
        /// Company Name Information
        /// </summary>
        public string Company
        {
            get { return Globals.Author; }
        }

        /// <summary>
        /// Version of this consumer
        /// </summary>
        public string Version
        {
            get { return Globals.Version; }
        }

        /// <summary>
        /// If no output is produced, this drive will not produce any output when the render method is
        /// called.  SPA will produce message output if this occurs.
        /// </summary>
        public bool RequiresOutput
        {
            get { return false; }
        }

        /// <summary>
        /// If this output driver can copy to the clipboard
        /// </summary>
        public bool CanCopy
        {
            get { return false; }
        }

        /// <summary>
        /// If this output driver can print
        /// </summary>
        public bool CanPrint
        {
            get { return false; }
        }

        /// <summary>
        /// If this output driver creates a output display for immediate view with no output file
        /// </summary>
        public bool HasOutputDisplay
        {
            get { return false; }
        }

        /// <summary>
        /// If this driver creates and output file
        /// </summary>
        public bool HasOutputFile
        {
            get { return true; }
        }

        /// <summary>
        /// This should be a unique GUID for this renderer.  This will be saved in any saved output file
        /// that is created from the main interface;
        /// </summary>
        public string Id
        {
            get { return "{50B01824-30A3-453c-8E3B-B6A9690840F9}"; }
        }

        /// <summary>
        /// This command will be called when the user chooses to copy the output to the clipboard
        /// </summary>
        public void DoCopy()
        {
        }

        /// <summary>
        /// This command will be called when the user chooses to print the output
        /// </summary>
        public void DoPrint()
        {
        }

        /// <summary>
        /// If this renderer has custom settings
        /// </summary>
        public bool HasCustomSettings
        {
            get { return true; }
        }

        /// <summary>
        /// This form is shown if the user chooses to modify any settings.  This form will be populated with the
        /// result of the SaveSettings function.
        /// </summary>
        /// <returns></returns>
        public bool ShowCustomSettingsForm(ref Dictionary<String, String> settings)
        {
            String templateFile = "";
            String baseDirectory = "";
            String templateSheetName = "";
            string createTaskSheetString = "";
            bool ret = false;

            settings.TryGetValue("TemplateFile", out templateFile);
            settings.TryGetValue("OutputDirectory", out baseDirectory);
            settings.TryGetValue("SheetName", out templateSheetName);
            settings.TryGetValue("CreateTaskSheets", out createTaskSheetString);
            if (!String.IsNullOrEmpty(createTaskSheetString))
            {
                // Boolean.Parse throws on any text other than True or False, in any case. Any
                // value this class saved through ToString below parses back.
                createTaskSheet = Boolean.Parse(createTaskSheetString);
            }

            ExcelGraphicsDriverSettings s = new ExcelGraphicsDriverSettings();
            s.OutputDirectory = baseDirectory;
            s.TemplateDocument = templateFile;
            s.SheetName = templateSheetName;
            s.CreateTaskSheets = createTaskSheet;
            if (s.ShowDialog() == true)
            {
                templateFile = s.TemplateDocument;
                baseDirectory = s.OutputDirectory;
                settings["TemplateFile"] = s.TemplateDocument;
                settings["OutputDirectory"] = s.OutputDirectory;
                settings["SheetName"] = s.SheetName;
                settings["CreateTaskSheets"] = s.CreateTaskSheets.ToString();
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Initialize the driver.  The dictionary will hold custom settings that are user selected.  If this returns
        /// false, the output will be aborted with an error.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool Initialize(Dictionary<String, String> settings)
        {
            string createTaskSheetString = "";

            settings.TryGetValue("TemplateFile", out fileName);
            settings.TryGetValue("OutputDirectory", out outputDirectory);
            settings.TryGetValue("SheetName", out sheetName);
            settings.TryGetValue("CreateTaskSheets", out createTaskSheetString);
            // An empty sheet name falls back to Sheet1 so that the sheet lookups in the render
            // methods have a name.
            if (String.IsNullOrEmpty(sheetName))
            {
                sheetName = "Sheet1";
            }
            if (!String.IsNullOrEmpty(createTaskSheetString))
            {
                createTaskSheet = Boolean.Parse(createTaskSheetString);
            }
            return true;
        }

        /// <summary>
        /// This is the primary method that is responsible for rendering the matching results from a report.
        /// The reportOutput is a ReportOutput structure that holds the result of the report generation
        /// as well as which input test plan generated the results.
        /// </summary>
        /// <param name="reportOutput"></param>
        /// <returns></returns>
        public bool RenderOutput(ReportOutput reportOutput, FinalReportOutputInformation finalReportInformation)
        {
            foreach (string key in reportOutput.ProjectKeys)
            {
                if (ProcessReport(reportOutput, key) == false)
                {
                    return false;
                }
                // Each project key makes its own output file, and each pass overwrites FileName,
                // so only the last file is recorded. The first failing key stops the loop.
                finalReportInformation.FileName = outputFileName;
            }
            return true;
        }

        private bool ProcessReport(ReportOutput reportOutput, string key)
        {
            bool error = false;

            if (OfficeUtils.IsExcelInstalled() == false)
            {
                lastError = "Could not find an Excel installation";
                return false;
            }

            app = OfficeUtils.GetExcelInstance();

            try
            {
                // ToDictionary throws on two items that share a criteria name; the catch below
                // reports it in lastError.
                Dictionary<string, SPACommon.Objects.ReportOutputItem> outputCriteria = reportOutput.OutputItems.ToDictionary(p => p.Criteria.Name, p => p);
                if (error == false && app != null)
                {
                    if (File.Exists(fileName) == false)
                    {
                        if (String.IsNullOrEmpty(fileName))
                        {
                            lastError = "No output template file defined.";
                            return false;
                        }
                        // A relative template name that is not found from the current directory is
                        // retried against the application's install location.
                        fileName = Path.Combine(Win32Helper.GetSPALocation(), fileName);
                        if (File.Exists(fileName) == false)
                        {
                            lastError = "Unable to locate template file " + fileName;
                            return false;
                        }
                    }

                    fileName = Path.GetFullPath(fileName);
                    // open the template excel document
                    app.Visible = true;
                    // The template is opened only to save a copy of it. All later edits go to the
                    // copy at outputFileName, so the template file is never changed.
                    Microsoft.Office.Interop.Excel._Workbook templateWorkbook = app.Workbooks.Open(fileName);
                    outputFileName = RendererCommon.GenerateUniqueFileName(fileName, outputDirectory);

                    // save it as a new document
                    app.ActiveWorkbook.SaveCopyAs(outputFileName);
                    // then close the template workbook
                    templateWorkbook.Close(ofalse, missing, missing);
                    // open the new workbook and work on it
                    Microsoft.Office.Interop.Excel.Workbook workbook = app.Workbooks.Open(outputFileName, missing, missing, missing, missing, missing,
                     missing, missing, missing, missing, missing, missing, missing, missing, missing);

                    bool success = false;
                    if (ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId))
                    {
                        InternalReportType reportType = ReportTypeIds.ReportType[reportOutput.ReportTypeId];
                        switch (reportType)
                        {
                            case InternalReportType.Matrix:
                                success = ProcessMatrixReport(app, outputCriteria, reportOutput, key);
                                break;
                            case InternalReportType.Simple:
                                success = ProcessSimpleReport(app, outputCriteria, reportOutput, key);
                                break;
                            case InternalReportType.Comparison:
                                success = ProcessComparisonReport(app, reportOutput);
                                break;
                            default:
                                lastError = "Report type ID:" + reportOutput.ReportTypeId + " is not supported by this output driver.";
                                return false;
                        }
                    }
                    else
                    {
                        lastError = "Report type ID:" + reportOutput.ReportTypeId + " is not supported by this output driver.";
                        return false;
                    }
                    if (success == false)
                    {
                        return false;
                    }
                    // The sheet is looked up by name from the settings, and Initialize sets it to
                    // Sheet1 when the name is empty. If the template has no sheet with that name,
                    // the indexer throws inside each renderer and the error message goes to
                    // lastError.
                    Microsoft.Office.Interop.Excel.Worksheet outputSheet = app.ActiveWorkbook.Sheets[sheetName] as Microsoft.Office.Interop.Excel.Worksheet;
                    if (outputSheet != null)
                    {
                        outputSheet.Select(missing);
                    }
                    // Only the field is cleared; the Excel instance stays open and visible with
                    // the finished workbook so the user can see it.
                    app = null;
                }
                else
                {
                    lastError = "Error connecting to Microsoft Excel";
                    error = true;
                }
            }
            catch (System.Exception e)
            {
                lastError = e.Message;
                error = true;
            }
            return error == false;
        }

        /// <summary>
        /// This routine handles generating the rows and columns of a matrix report
        /// </summary>
        /// <param name="app"></param>
        /// <param name="outputCriteria"></param>
        /// <param name="reportOutput"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool ProcessMatrixReport(Microsoft.Office.Interop.Excel._Application app, Dictionary<string, ReportOutputItem> outputCriteria,
            ReportOutput reportOutput, string key)
        {
            bool error = false;

            Microsoft.Office.Interop.Excel.Worksheet ws = app.ActiveWorkbook.Worksheets[sheetName] as Microsoft.Office.Interop.Excel.Worksheet;
            char[] delimiters = new char[] { '{', '}' };

            int xAxisColumn = -1;
            int xAxisRow = -1;
            int yAxisColumn = -1;
            int yAxisRow = -1;

            // first scan the workbook for variables to substitute
            // these are formatted as {varible} and for simplicity sake
            // we are going to search all cells to see if the text value
            // contains these start and end markers, and are contained
            // in our dictionary.  On the off chance this is a numeric
            // field, we will convert it to a string.  Bad, worst case
            // items won't match and will just be ignored.
            foreach (Microsoft.Office.Interop.Excel.Range cell in ws.UsedRange)
            {
                if (cell.Value2 != null)
                {
                    String text = cell.Value2.ToString();
                    if (text.StartsWith("{") && text.EndsWith("}"))
                    {
                        text = text.Trim(delimiters);
                        if (text.ToLower() == "x-axis")
                        {
                            xAxisColumn = cell.Column;
                            xAxisRow = cell.Row;
                        }
                        if (text.ToLower() == "y-axis")
                        {
                            yAxisColumn = cell.Column;
                            yAxisRow = cell.Row;
                        }
                    }
                    // The scan stops early once both tags are found. If a tag appears more than
                    // once, the last one read before that point is the one used.
                    if (xAxisRow > -1 && xAxisColumn > -1 && yAxisColumn > -1 && yAxisRow > -1)
                    {
                        break;
                    }
                }
            }
            // Neither tag can be missing. A -1 row or column would be an invalid cell index for
            // Excel.
            if (xAxisRow == -1 || xAxisColumn == -1 || yAxisColumn == -1 || yAxisRow == -1)
            {
                lastError = "For a matrix report the starting x and y axis must be defined.  The proper tags that must exist are {x-axis} and {y-axis}.";
                return false;
            }

            // now produce output for each item
            List<ReportOutputItem> xAxisItems = reportOutput.OutputItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();
            // Items with RowNumber 0 or less are left out of the rows, and ColumnNumber 0 or less
            // keeps an item out of the columns. One item can be in both lists.
            List<ReportOutputItem> yAxisItems = reportOutput.OutputItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();
            int x = xAxisColumn;
            // Both headings and data start on the {x-axis} row. The column headings overwrite that
            // row going right from the tag, and the data rows start one row below it, with the row
            // label in the {y-axis} column.
            int y = xAxisRow;

            // output the x axis headings
            foreach (SPACommon.Objects.ReportOutputItem item in xAxisItems)
            {
                Microsoft.Office.Interop.Excel.Range range = ws.Cells[y, x] as Microsoft.Office.Interop.Excel.Range;
                range.Value2 = item.Criteria.Name;
                range.Font.Bold = true;
                range.EntireColumn.AutoFit();
                x++;
            }
            y++;
            foreach (SPACommon.Objects.ReportOutputItem yItem in yAxisItems)
            {
                x = yAxisColumn;

                Microsoft.Office.Interop.Excel.Range range = ws.Cells[y, x] as Microsoft.Office.Interop.Excel.Range;
                range.Value2 = yItem.Criteria.Name;
                range.Font.Bold = true;
                range.EntireColumn.AutoFit();
                x++;
                foreach (SPACommon.Objects.ReportOutputItem columnOutputItem in xAxisItems)
                {
                    // Score[key] is looked up on both items for every cell, so each row and column
                    // item must hold a score for this project key or the indexer throws and the
                    // whole report fails.
                    List<string> crossValues = yItem.Score[key].MatchedIds;
                    // Only ids that this row's criteria and this column's criteria both matched
                    // are counted; matchTasks and crossValues are not used after this, so the
                    // count and the linked sheet both come from the task join below.
                    List<string> matchTasks = crossValues.Where(v => columnOutputItem.Score[key].MatchedIds.Contains(v)).ToList();
                    // The join keeps the row item's task object for each UniqueIdentifier found in
                    // both lists. If an identifier occurs twice in both lists the pair is emitted
                    // four times, so the cell count rises with duplicates.
                    List<SPACommon.TaskInformation> tasks = yItem.Score[key].MatchedTasks.Join(columnOutputItem.Score[key].MatchedTasks,
                        t => t.UniqueIdentifier, o => o.UniqueIdentifier, (t, o) => t).ToList();
                    range = ws.Cells[y, x] as Microsoft.Office.Interop.Excel.Range;
                    range.Value2 = tasks.Count.ToString();
                    if (tasks.Count > 0 && createTaskSheet)
                    {
                        // A task sheet is added only for non-empty cells, so a zero cell never
                        // gets a link. The sheet is named from the row and column criteria names
                        // joined by a hyphen.
                        Microsoft.Office.Interop.Excel.Worksheet taskSheetWorkSheet = reportUtils.CreateExcelTaskWorksheet (app, tasks, yItem.Criteria.Name + "-" +columnOutputItem.Criteria.Name);
                        // The link target is written as 'SheetName'!A1 with quotes so that sheet
                        // names built from criteria names, which can hold spaces and a hyphen,
                        // still resolve inside the workbook.
                        range.Hyperlinks.Add(range, "", "'" + taskSheetWorkSheet.Name + "'!A1", tasks.Count.ToString() + " tasks", tasks.Count.ToString());
                    }
                    x++;
                }
                y++;
            }
            (app.ActiveWorkbook.Worksheets[sheetName] as Microsoft.Office.Interop.Excel.Worksheet).Activate();

            return error == false;
        }

        /// <summary>
        /// This routine handles generating the rows of a comparison report
        /// </summary>
        /// <param name="app"></param>
        /// <param name="reportOutput"></param>
        /// <returns></returns>
        private bool ProcessComparisonReport(Microsoft.Office.Interop.Excel._Application app, ReportOutput reportOutput)
        {
            Microsoft.Office.Interop.Excel.Worksheet ws = app.ActiveWorkbook.Worksheets[sheetName] as Microsoft.Office.Interop.Excel.Worksheet;
            char[] delimiters = new char[] { '{', '}' };

            int xAxisColumn = -1;
            int xAxisRow = -1;
            int yAxisColumn = -1;
            int yAxisRow = -1;

            // first scan the workbook for variables to substitute
            // these are formatted as {varible} and for simplicity sake
            // we are going to search all cells to see if the text value
            // contains these start and end markers, and are contained
            // in our dictionary.  On the off chance this is a numeric
            // field, we will convert it to a string.  Bad, worst case
            // items won't match and will just be ignored.
            foreach (Microsoft.Office.Interop.Excel.Range cell in ws.UsedRange)
            {
                if (cell.Value2 != null)
                {
                    String text = cell.Value2.ToString();
                    if (text.StartsWith("{") && text.EndsWith("}"))
                    {
                        text = text.Trim(delimiters);
                        if (text.ToLower() == "x-axis")
                        {
                            xAxisColumn = cell.Column;
                            xAxisRow = cell.Row;
                        }
                        if (text.ToLower() == "y-axis")
                        {
                            yAxisColumn = cell.Column;
                            yAxisRow = cell.Row;
                        }
                    }
                    if (xAxisRow > -1 && xAxisColumn > -1 && yAxisColumn > -1 && yAxisRow > -1)
                    {
                        break;
                    }
                }
            }
            if (xAxisRow == -1 || xAxisColumn == -1 || yAxisColumn == -1 || yAxisRow == -1)
            {
                lastError = "For a comparison report the starting x and y axis must be defined.  The proper tags that must exist are {x-axis} and {y-axis}.";
                return false;
            }

            // This check stops OutputItems[0] from failing on an empty list further down.
            if (reportOutput.OutputItems.Count() == 0)
            {
                lastError = "No report items to generate";
                return false;
            }

            // now produce output for each item
            int x = xAxisColumn;
            int y = xAxisRow;
            List<string> projectFiles = new List<string>();

            // The project columns come from the first item's FullScoresByProject keys. Every later
            // item must hold the same project keys, or the lookup below throws.
            foreach (string project in reportOutput.OutputItems[0].FullScoresByProject.Keys)
            {
                projectFiles.Add(project);
                string projectName = Path.GetFileName(project);

                Microsoft.Office.Interop.Excel.Range range = ws.Cells[y, x] as Microsoft.Office.Interop.Excel.Range;
                range.Value2 = projectName;
                range.Font.Bold = true;
                x++;
            }
            y++;
            foreach (SPACommon.Objects.ReportOutputItem item in reportOutput.OutputItems)
            {
                // x is reset to the {y-axis} column for the label, and each value is written after
                // x is increased, so values start one column to the right of the label.
                x = yAxisColumn;

                Microsoft.Office.Interop.Excel.Range range = ws.Cells[y, x] as Microsoft.Office.Interop.Excel.Range;
                range.Value2 = item.Criteria.Name;
                range.Font.Bold = true;
                foreach (String project in projectFiles)
                {
                    List<Score> projectScores = item.FullScoresByProject[project];
                    // Each project takes one column and shows its first score whose CriteriaId
                    // equals this item's FilterId; with no such score its cell stays empty.
                    x++;
                    foreach (Score s in projectScores)
                    {
                        if (s.CriteriaId == item.Criteria.FilterId)
                        {
                            range = ws.Cells[y, x] as Microsoft.Office.Interop.Excel.Range;
                            range.Value2 = s.Raw;
                            // The link text and the cell text both show the raw score. The task
                            // sheet lists s.MatchedTasks for this project's score.
                            if (s.Raw > 0 && createTaskSheet)
                            {
                                Microsoft.Office.Interop.Excel.Worksheet taskSheetWorkSheet = reportUtils.CreateExcelTaskWorksheet(app, s.MatchedTasks, item.Criteria.Name);
                                range.Hyperlinks.Add(range, "", "'" + taskSheetWorkSheet.Name + "'!A1", s.Raw.ToString() + " tasks", s.Raw.ToString());
                            }
                            break;
                        }
                    }
                }
                y++;
            }
            (app.ActiveWorkbook.Worksheets[sheetName] as Microsoft.Office.Interop.Excel.Worksheet).Activate();

            return true;
        }

        /// <summary>
        /// This handles processing a simple report type. x, y, and z axis will not work
        /// on a flat sheet
        /// </summary>
        /// <param name="app"></param>
        /// <param name="outputCriteria"></param>
        /// <param name="reportOutput"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool ProcessSimpleReport(Microsoft.Office.Interop.Excel._Application app, Dictionary<string, ReportOutputItem> outputCriteria,
            ReportOutput reportOutput, string key)
        {
            Microsoft.Office.Interop.Excel.Worksheet ws = app.ActiveWorkbook.Worksheets[sheetName] as Microsoft.Office.Interop.Excel.Worksheet;
            char[] delimiters = new char[] { '{', '}' };
            bool headerProcessed = false;

            // first scan the workbook for variables to substitute
            // these are formatted as {varible} and for simplicity sake
            // we are going to search all cells to see if the text value
            // contains these start and end markers, and are contained
            // in our dictionary.  On the off chance this is a numeric
            // field, we will convert it to a string.  Bad, worst case
            // items won't match and will just be ignored.
            foreach (Microsoft.Office.Interop.Excel.Range cell in ws.UsedRange)
            {
                if (cell.Value2 != null)
                {
                    String text = cell.Value2.ToString();
                    if (text.StartsWith("{") && text.EndsWith("}"))
                    {
                        // A cell of the form {Criteria:field} is replaced in place with that field
                        // of the named criteria item. Names that do not match any criteria are
                        // left as they are.
                        int sep = text.IndexOf(":");
                        if (sep > -1)
                        {
                            string criteriaName = text.Substring(0, sep).Trim(delimiters);
                            // The criteria name is matched by exact dictionary key, while the
                            // field name is lowercased before lookup.
                            string replacementText = text.Substring(sep + 1, text.Length - sep - 1).Trim(delimiters);
                            if (outputCriteria.ContainsKey(criteriaName))
                            {
                                SPACommon.Objects.ReportOutputItem item = outputCriteria[criteriaName];
                                cell.Value2 = RendererCommon.GetFieldText(replacementText.ToLower(), InternalReportType.Simple, item, key);
                            }
                        }
                        else
                        {
                            bool valid = false;
                            switch (text.Trim(delimiters).ToLower())
                            {
                                case "name":
                                case "description":
                                case "count":
                                case "threshold1":
                                case "threshold2":
                                case "gradetype":
                                case "score":
                                    valid = true;
                                    break;
                            }
                            // Only the first cell found whose whole text is a known field tag is
                            // taken as the header row. Every tagged cell in that row becomes a
                            // column, in left-to-right order, including tags not in the list
                            // above.
                            if (valid == true && headerProcessed == false)
                            {
                                headerProcessed = true;
                                // assume this is the header row so we have to take all columns
                                List<string> headerItems = new List<string>();
                                int startingCell = -1;
                                int headerRow = -1;

                                // change .NET to language to American so that any
                                // operations regarding decimal places will be correct
                                Thread th = Thread.CurrentThread;
                                CultureInfo c = th.CurrentCulture;
                                // The culture is switched to en-US while the numbers are formatted
                                // and the rows written. It is set back when the rows are done or
                                // an exception ends them.
                                th.CurrentCulture = new System.Globalization.CultureInfo("en-US");

                                try
                                {
                                    headerRow = cell.Row;
                                    Microsoft.Office.Interop.Excel.Range headerrange = ws.Cells[headerRow, 1] as Microsoft.Office.Interop.Excel.Range;
                                    headerrange = headerrange.EntireRow;
                                    // EntireRow covers every column in the sheet, so this loop reads
                                    // every cell of the header row, not just the used ones.
                                    foreach (Microsoft.Office.Interop.Excel.Range header in headerrange.Cells)
                                    {
                                        if (header.Value2 != null && String.IsNullOrEmpty(header.Value2.ToString()) == false)
                                        {
                                            String headertext = header.Value2.ToString();
                                            if (headertext.StartsWith("{") && headertext.EndsWith("}"))
                                            {
                                                if (startingCell == -1)
                                                {
                                                    startingCell = header.Column;
                                                }
                                                string fieldName = headertext.Trim(delimiters);
                                                headerItems.Add(fieldName);
                                            }
                                        }
                                    }
                                    // refrange always points at the row being filled. Before each item
                                    // is filled its row is copied onto the next row, so every item row
                                    // keeps the header row's formatting and tags and no link of the
                                    // item before it. The next pass then overwrites the tags in the copy.
                                    Microsoft.Office.Interop.Excel.Range refrange = headerrange;
                                    foreach (SPACommon.Objects.ReportOutputItem item in reportOutput.OutputItems)
                                    {
                                        refrange.EntireRow.Copy(missing);
                                        refrange.get_Offset(1, 0).PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteAll,
                                                Microsoft.Office.Interop.Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, missing, missing);
                                        int x = startingCell;
                                        foreach (string fieldName in headerItems)
                                        {
                                            Microsoft.Office.Interop.Excel.Range range = refrange.Cells[1, x] as Microsoft.Office.Interop.Excel.Range;
                                            string fieldText = RendererCommon.GetFieldText(fieldName, InternalReportType.Simple, item, key);
                                            range.Value2 = fieldText;
                                            // The match is exact and case-sensitive, so only a header
                                            // tag written as {Name} gets the task-sheet link; {name}
                                            // gets text only.
                                            if (createTaskSheet && fieldName == "Name")
                                            {
                                                Score s = item.Score[key];
                                                if (s.Raw > 0 && createTaskSheet)
                                                {
                                                    Microsoft.Office.Interop.Excel.Worksheet taskSheetWorkSheet = reportUtils.CreateExcelTaskWorksheet(app, s.MatchedTasks, item.Criteria.Name);
                                                    range.Hyperlinks.Add(range, "", "'" + taskSheetWorkSheet.Name + "'!A1", s.Raw.ToString() + " tasks", fieldText);
                                                }
                                            }
                                            x++;
                                        }
                                        refrange = refrange.get_Offset(1, 0);
                                    }
                                    // After the loop refrange is the last pasted copy, which still
                                    // holds the raw tags, so deleting it removes the leftover template
                                    // row. With no items the header row itself is deleted.
                                    refrange.Delete(missing);
                                }
                                finally
                                {
                                    // restore current locale
                                    th.CurrentCulture = c;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This handles displaying the output form to the main form.  Delegates responsibility for the output
        /// to the main form.
        /// </summary>
        /// <returns></returns>
        public System.Windows.Controls.UserControl DoOutputDisplay()
        {
            return null;
        }

        /// <summary>
        /// This method handles the scenario where the output file in the database now exists on the disk.
        /// For this scenario, we will just try to open the file if Excel is installed.  If Excel is not installed
        /// we will fail
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool DoOutputFile(string fileName)
        {
            bool ret = true;
            if (OfficeUtils.IsExcelInstalled() == false)
            {
                lastError = "Could not find an Excel installation";
                return false;
            }

            app = OfficeUtils.GetExcelInstance();

            if (app != null)
            {
                Microsoft.Office.Interop.Excel.Worksheet activeSheet = null;
                Microsoft.Office.Interop.Excel.Workbook activeWorkbook = null;
                try
                {
                    activeWorkbook = app.ActiveWorkbook;
                    activeSheet = app.ActiveWorkbook.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
                }
                catch (Exception) { }

                bool openWorkbook = false;
                // The compare ignores case because Windows paths are case-insensitive. If the file
                // is already the active workbook it is brought forward rather than opened a second
                // time.
                if (activeWorkbook != null && activeSheet != null && activeWorkbook.FullName.ToLower() == fileName.ToLower())
                {
                    app.Visible = true;
                    activeSheet.Activate();
                    Microsoft.Office.Interop.Excel.Range cell = activeSheet.Cells[1, 1] as Microsoft.Office.Interop.Excel.Range;
                    cell.Select();
                    openWorkbook = true;
                }

                if (openWorkbook == false)
                {
                    // The third argument opens the workbook read-only.
                    app.Workbooks.Open(fileName, missing, otrue);
                }
                app.Visible = true;
            }
            else
            {
                lastError = "Error connecting to Microsoft Excel";
                return false;
            }
            return ret;
        }
    }
}
