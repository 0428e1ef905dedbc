/*
 * Fills an HTML report template once per project key by loading it into a hidden WPF WebBrowser,
 * rewriting brace-delimited placeholders in its table cells through the MSHTML DOM, and saving the
 * result to the output directory. GenerateHTMLFile drives each pass: it stores its arguments and
 * the current key in fields, adds a new browser, waits for Initialized, navigates to the template
 * and pumps messages until browser_LoadCompleted signals htmlParseDone. browser_LoadCompleted
 * picks the simple, matrix or comparison filler from the report type, and on success writes the
 * page and copies the accompanying files. Failures are reported through LastError rather than
 * thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mshtml;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Navigation;
using Renderers;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for HTMLUserControl.xaml
    /// </summary>
    public partial class HTMLUserControl : Window
    {
        /// <summary>
        /// Arguments of the current GenerateHTMLFile call, kept in fields because
        /// browser_LoadCompleted and the fillers receive only the document.
        /// </summary>
        ReportOutput reportOutput;
        string templateFile;
        string outputDirectory;
        /// <summary>
        /// Path of the last report written; reset at the start of each GenerateHTMLFile call and
        /// set in browser_LoadCompleted after a successful fill.
        /// </summary>
        string outputFile = "";
        /// <summary>
        /// Project key of the current pass; the fillers pass it to RendererCommon.GetFieldText, and
        /// the matrix filler uses it to index each item's Score.
        /// </summary>
        string key = "";
        List<string> accompanyingFiles;
        /// <summary>
        /// A new browser is made for each key, then removed from stackPanelBrowser and disposed at
        /// the end of that pass.
        /// </summary>
        WebBrowser browser;

        /// <summary>
        /// Message of the most recent failure; it is cleared only in the constructor, so after a
        /// later call it may still hold an earlier message.
        /// </summary>
        public string LastError { get; set; }
        /// <summary>
        /// Set when the current key's fill has finished or failed; the pump loop in
        /// GenerateHTMLFile polls it.
        /// </summary>
        ManualResetEvent htmlParseDone;
        /// <summary>
        /// Set by browser_Initialized; GenerateHTMLFile waits on it before navigating.
        /// </summary>
        ManualResetEvent htmlLoadDone;

        public HTMLUserControl()
        {
            // Empty means no failure has been recorded.
            LastError = "";
            InitializeComponent();
        }

        /// <summary>
        /// Writes one report per project key. Each pass overwrites outputFile, so the path returned
        /// is the last file written by this call, or an empty string if none was written.
        /// </summary>
        public string GenerateHTMLFile(ReportOutput reportOutput, string templateFile, string outputDirectory, List<string> accompanyingFiles)
        {
            outputFile = "";
            try
            {
                this.reportOutput = reportOutput;
                this.templateFile = templateFile;
                this.outputDirectory = outputDirectory;
                this.accompanyingFiles = accompanyingFiles;

                // Each key gets its own pass against the same template and report output.
                foreach (string key in reportOutput.ProjectKeys)
                {
                    this.key = key;
                    // New unsignalled events for each pass, so a signal left over from the
                    // previous key cannot end this key's wait early.
                    htmlLoadDone = new ManualResetEvent(false);
                    htmlParseDone = new ManualResetEvent(false);

                    // Keeps the window that hosts the browser hidden while the report is built.
                    this.Visibility = Visibility.Hidden;

                    browser = new WebBrowser();
                    browser.LoadCompleted += new LoadCompletedEventHandler(browser_LoadCompleted);
                    browser.Initialized += new EventHandler(browser_Initialized);
                    // The browser is placed in the panel before navigation; the wait below blocks
                    // until browser_Initialized sets htmlLoadDone.
                    stackPanelBrowser.Children.Add(browser);
                    htmlLoadDone.WaitOne();
                    // new Uri needs an absolute path or URI; a relative templateFile throws
                    // UriFormatException, which the outer catch records.
                    browser.Navigate(new Uri(templateFile));

                    // Pumps messages for up to ten one-second steps so that LoadCompleted can run
                    // on this thread. The loop exits once this key's htmlParseDone is set.
                    for (int i = 0; i < 10; i++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        // Each step blocks this thread for one second, so a key whose fill never
                        // signals costs about ten seconds.
                        System.Threading.Thread.Sleep(1000);

                        // WaitOne(0) tests the event without blocking.
                        if (htmlParseDone.WaitOne(0))
                            break;
                    }

                    // Runs whether or not the fill finished, so a page that has not signalled by
                    // the last step is dropped.
                    stackPanelBrowser.Children.Remove(browser);
                    browser.Dispose();
                }
            }
            catch (Exception e)
            {
                // The catch lies outside the loop, so an exception stops all remaining keys;
                // outputFile keeps the last file already written.
                htmlParseDone.Set();
                LastError = e.Message;
            }

            return outputFile;
        }


        void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The loaded template as an MSHTML document; the fillers edit this DOM in place.
            HTMLDocument doc = browser.Document as HTMLDocument;

            // An unknown report type does not set htmlParseDone, so the caller's wait runs its full
            // ten seconds.
            if (!ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId))
            {
                LastError = "Unsupported report type of ID: " + reportOutput.ReportTypeId;
                return;
            }

            // Stays false when the report type maps to a value that none of the cases handle, so
            // no file is written.
            bool success = false;
            switch (ReportTypeIds.ReportType[reportOutput.ReportTypeId])
            {
                case InternalReportType.Simple:
                    success = GenerateSimpleReport(doc);
                    break;

                case InternalReportType.Matrix:
                    success = GenerateMatrixReport(doc);
                    break;

                case InternalReportType.Comparison:
                    success = GenerateComparisonReport(doc);
                    break;
            }

            // A fill that failed has set LastError; its partly filled page is not saved.
            if (!success)
            {
                htmlParseDone.Set();
                return;
            }

            // innerHTML of the root element is its content without the html tag itself, so the
            // saved text holds the head and body markup.
            string result = doc.documentElement.innerHTML;

            outputFile = RendererCommon.GenerateUniqueFileName(templateFile, outputDirectory, "");
            // WriteAllText creates the file or overwrites an existing one.
            File.WriteAllText(outputFile, result);

            if(accompanyingFiles != null)
            {
                foreach(string accompanyingFile in accompanyingFiles)
                {
                    // Copies keep only the source file name and overwrite existing files, so two
                    // accompanying files with the same name leave the last one; the copying
                    // repeats for every key.
                    string newFile = Path.Combine(outputDirectory, Path.GetFileName(accompanyingFile));
                    File.Copy(accompanyingFile, newFile, true);
                }
            }

            // Signalled only after writing and copying, which ends the pump loop for this key.
            htmlParseDone.Set();
        }

        /// <summary>
        /// Replaces each cell whose text is {scoringmatrix}, in any case, with a nested table.
        /// Criteria of items with ColumnNumber above zero head the columns in ascending order,
        /// criteria of items with RowNumber above zero label the rows in ascending order, and each
        /// cell counts the MatchedIds the row item and the column item share under the current key.
        /// For example, row ids a, b, c against column ids b, c, d give 2. Errors set LastError and
        /// return false.
        /// </summary>
        bool GenerateMatrixReport(HTMLDocument doc)
        {
            bool success = true;
            HTMLBody hbody = (HTMLBody)doc.body;
            IHTMLElementCollection rows = hbody.getElementsByTagName("tr");
            HTMLTable matrixTable = null;
            // Strips the braces from placeholders such as {ScoringMatrix}.
            char[] charsToTrim = new char[] { '{', '}' };

            try
            {
                foreach (IHTMLElement tr in rows)
                {
                    // Only MSHTML row and cell objects are processed; anything else in the
                    // collections is skipped.
                    if (tr is HTMLTableRowClass)
                    {
                        HTMLTableRow row = tr as HTMLTableRow;

                        // if this row has a matrix in it, this is the "parent"
                        foreach (IHTMLElement cell in row.cells)
                        {
                            if (cell is HTMLTableCellClass)
                            {
                                HTMLTableCell td = cell as HTMLTableCell;

                                // Only text that both starts with { and ends with } counts as a
                                // placeholder.
                                if (String.IsNullOrEmpty(td.innerText) ||
                                    !td.innerText.StartsWith("{") ||
                                    !td.innerText.EndsWith("}"))
                                    continue;

                                // Lowercased, so the scoringmatrix match ignores case; other
                                // tokens are left untouched.
                                string matrixType = td.innerText.Trim(charsToTrim).ToLower();

                                switch (matrixType)
                                {
                                    case "scoringmatrix":

                                        // Clears the placeholder text before the table is appended
                                        // into the same cell.
                                        td.innerText = "";

                                        // columns
                                        List<ReportOutputItem> columnOutputItems = reportOutput.OutputItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();

                                        // rows
                                        List<ReportOutputItem> rowOutputItems = reportOutput.OutputItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();

                                        // insert a table
                                        IHTMLElement tableelement = doc.createElement("table");
                                        td.appendChild(tableelement as IHTMLDOMNode);
                                        matrixTable = tableelement as HTMLTable;

                                        // create the header
                                        IHTMLElement trh = doc.createElement("tr");
                                        HTMLTableRow headerRow = trh as HTMLTableRow;
                                        // Blank top-left cell above the row labels.
                                        IHTMLElement tdh = doc.createElement("td");
                                        headerRow.appendChild(tdh as IHTMLDOMNode);

                                        foreach (ReportOutputItem columnOutputItem in columnOutputItems)
                                        {
                                            IHTMLDOMNode tdhDom = doc.createElement("td") as IHTMLDOMNode;
                                            headerRow.appendChild(tdhDom);
                                            HTMLTableCell tdhCell = tdhDom as HTMLTableCell;
                                            tdhCell.innerHTML = columnOutputItem.Criteria.Name;
                                        }

                                        matrixTable.appendChild(trh as IHTMLDOMNode);

                                        // create the matrix data
                                        foreach (ReportOutputItem rowOutputItem in rowOutputItems)
                                        {
                                            IHTMLDOMNode matrixRow = doc.createElement("tr") as IHTMLDOMNode;

                                            IHTMLDOMNode matrixRowLabelDom = doc.createElement("td") as IHTMLDOMNode;
                                            matrixRow.appendChild(matrixRowLabelDom);
                                            HTMLTableCell matrixRowLabelCell = matrixRowLabelDom as HTMLTableCell;
                                            matrixRowLabelCell.innerHTML = rowOutputItem.Criteria.Name;

                                            foreach (ReportOutputItem columnOutputItem in columnOutputItems)
                                            {
                                                IHTMLDOMNode matrixColumn = doc.createElement("td") as IHTMLDOMNode;
                                                matrixRow.appendChild(matrixColumn);
                                                HTMLTableCell matrixColumnCell = matrixColumn as HTMLTableCell;

                                                // If the Score lookup for the current key throws,
                                                // the catch records the message and the whole fill
                                                // fails.
                                                List<string> rowMatches = rowOutputItem.Score[key].MatchedIds;
                                                // Counts each row id that also appears in the
                                                // column's list, so a duplicate id in the row list
                                                // is counted once per occurrence.
                                                List<string> intersect = rowMatches.Where(v => columnOutputItem.Score[key].MatchedIds.Contains(v)).ToList();

                                                matrixColumnCell.innerHTML = intersect.Count.ToString();
                                            }

                                            matrixTable.appendChild(matrixRow);
                                        }

                                        break;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error ends the whole fill; cells already rewritten stay changed in the DOM,
                // but browser_LoadCompleted does not save it.
                LastError = e.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Replaces {scoringmatrix} with a table of projects against criteria. Each cell is the Raw
        /// score, formatted to one decimal, of the project's first score whose CriteriaId equals the
        /// criterion's FilterId, or empty when the project has none.
        /// </summary>
        bool GenerateComparisonReport(HTMLDocument doc)
        {
            bool success = true;
            HTMLBody hbody = (HTMLBody)doc.body;
            IHTMLElementCollection rows = hbody.getElementsByTagName("tr");
            char[] charsToTrim = new char[] { '{', '}' };
            HTMLTable matrixTable = null;

            try
            {
                foreach (IHTMLElement tr in rows)
                {
                    if (tr is HTMLTableRowClass)
                    {
                        HTMLTableRow row = tr as HTMLTableRow;

                        // if this row has a matrix in it, this is the "parent"
                        foreach (IHTMLElement cell in row.cells)
                        {
                            if (cell is HTMLTableCellClass)
                            {
                                HTMLTableCell td = cell as HTMLTableCell;

                                if (String.IsNullOrEmpty(td.innerText) ||
                                    !td.innerText.StartsWith("{") ||
                                    !td.innerText.EndsWith("}"))
                                    continue;

                                string matrixType = td.innerText.Trim(charsToTrim).ToLower();

                                switch (matrixType)
                                {
                                    case "scoringmatrix":
                                        td.innerText = "";

                                        // insert a table
                                        IHTMLElement tableelement = doc.createElement("table");
                                        td.appendChild(tableelement as IHTMLDOMNode);
                                        matrixTable = tableelement as HTMLTable;

                                        // create the header
                                        IHTMLElement trh = doc.createElement("tr");
                                        HTMLTableRow headerRow = trh as HTMLTableRow;
                                        IHTMLElement tdh = doc.createElement("td");
                                        headerRow.appendChild(tdh as IHTMLDOMNode);

                                        List<string> columnIds = new List<string>();
                                        // Columns come from the first output item's project ids,
                                        // so an empty OutputItems throws here, and every item is
                                        // then indexed by these same ids.
                                        foreach (string projectId in reportOutput.OutputItems[0].FullScoresByProject.Keys)
                                            columnIds.Add(projectId);

                                        foreach (string projectId in columnIds)
                                        {
                                            IHTMLDOMNode tdhDom = doc.createElement("td") as IHTMLDOMNode;
                                            headerRow.appendChild(tdhDom);
                                            HTMLTableCell tdhCell = tdhDom as HTMLTableCell;
                                            // The header shows only the part after the last
                                            // directory separator, so a project id such as
                                            // projects\alpha.xml displays as alpha.xml.
                                            tdhCell.innerHTML = Path.GetFileName(projectId);
                                        }

                                        matrixTable.appendChild(trh as IHTMLDOMNode);

                                        // create the matrix data
                                        foreach (ReportOutputItem rowOutputItem in reportOutput.OutputItems)
                                        {
                                            IHTMLDOMNode matrixRow = doc.createElement("tr") as IHTMLDOMNode;

                                            IHTMLDOMNode matrixRowLabelDom = doc.createElement("td") as IHTMLDOMNode;
                                            matrixRow.appendChild(matrixRowLabelDom);
                                            HTMLTableCell matrixRowLabelCell = matrixRowLabelDom as HTMLTableCell;
                                            matrixRowLabelCell.innerHTML = rowOutputItem.Criteria.Name;

                                            foreach (string projectId in columnIds)
                                            {
                                                // The lookup is made for every project column, even
                                                // when the cell ends up empty.
                                                List<Score> scores = rowOutputItem.FullScoresByProject[projectId];
                                                // Each project gets one cell, so the cells stay under
                                                // their project headers.
                                                IHTMLDOMNode matrixColumn = doc.createElement("td") as IHTMLDOMNode;
                                                matrixRow.appendChild(matrixColumn);
                                                HTMLTableCell matrixColumnCell = matrixColumn as HTMLTableCell;
                                                foreach (Score score in scores)
                                                {
                                                    if (score.CriteriaId == rowOutputItem.Criteria.FilterId)
                                                    {
                                                        // f1 gives one decimal place, so a Raw of 3.46
                                                        // prints as 3.5.
                                                        matrixColumnCell.innerHTML = score.Raw.ToString("f1");
                                                        break;
                                                    }
                                                }

                                                matrixTable.appendChild(matrixRow);
                                            }
                                        }

                                        break;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Fills two kinds of placeholder. A cell such as {Speed:score} is split at its first colon
        /// into a criterion name and a field, and is replaced with that item's field text for the
        /// current key. A cell holding one of the listed bare field names makes its row the loop
        /// template: the first output item fills that row, and every further item gets a new row
        /// appended to the same table section, filled column by column from the template's field
        /// names.
        /// </summary>
        bool GenerateSimpleReport(HTMLDocument doc)
        {
            HTMLBody body = (HTMLBody)doc.body;
            IHTMLElementCollection rows = body.getElementsByTagName("tr");
            char[] charsToTrim = new char[] { '{', '}' };

            // foundField and foundLoopRow are never reset, so only the first row with a bare field
            // name becomes the template, and later bare fields are left as they are.
            bool foundField = false;
            bool foundLoopRow = false;
            bool success = true;

            try
            {
                // ToDictionary throws on duplicate criterion names; the catch below reports it.
                var reportItemDictionary = reportOutput.OutputItems.ToDictionary(p => p.Criteria.Name, p => p);

                foreach (IHTMLElement tr in rows)
                {
                    if (tr is HTMLTableRowClass)
                    {
                        HTMLTableRow row = tr as HTMLTableRow;

                        // iterate through each cell
                        foreach (IHTMLElement cell in row.cells)
                        {
                            if (cell is HTMLTableCellClass)
                            {
                                HTMLTableCell td = cell as HTMLTableCell;

                                if (String.IsNullOrEmpty(td.innerText) ||
                                    !td.innerText.StartsWith("{") ||
                                    !td.innerText.EndsWith("}"))
                                    continue;

                                // equation identifier replacement
                                int index = td.innerText.IndexOf(":");
                                // Example: {Speed:Score} gives criteriaName Speed and
                                // criteriaField Score; only the field is lowercased, so the
                                // dictionary match on the name is case-sensitive.
                                if (index > -1)
                                {
                                    string criteriaName = td.innerText.Substring(0, index).Trim(charsToTrim);
                                    string criteriaField = td.innerText.Substring(index + 1, td.innerText.Length - index - 1).Trim(charsToTrim);

                                    // A name with no matching item throws KeyNotFoundException,
                                    // which the catch below records.
                                    var item = reportItemDictionary[criteriaName];
                                    td.innerText = RendererCommon.GetFieldText(criteriaField.ToLower(), InternalReportType.Simple, item, key);
                                }
                                else
                                {
                                    string field = td.innerText.Trim(charsToTrim).ToLower();
                                    switch (field)
                                    {
                                        case "name":
                                        case "description":
                                        case "count":
                                        case "threshold1":
                                        case "threshold2":
                                        case "gradetype":
                                        case "score":
                                            foundField = true;
                                            break;
                                    }

                                    if (foundField && !foundLoopRow)
                                    {
                                        foundLoopRow = true;

                                        // found the looping row, so just iterate through this again
                                        // this is the template row to use
                                        List<string> fields = new List<string>();
                                        // The field list is read from every td in the template
                                        // row, including cells that are not bare field names;
                                        // their lowercased text goes to GetFieldText as it is.
                                        IHTMLElementCollection innerTds = row.getElementsByTagName("td");
                                        foreach (IHTMLElement innerTd in innerTds)
                                        {
                                            if (innerTd is HTMLTableCellClass)
                                            {
                                                HTMLTableCell innerCell = innerTd as HTMLTableCell;
                                                fields.Add(innerCell.innerText.Trim(charsToTrim).ToLower());
                                            }
                                        }

                                        // The first item reuses the template row itself, so N
                                        // output items leave N rows: the original plus N minus one
                                        // copies.
                                        bool skipFirst = true;
                                        foreach (var item in reportOutput.OutputItems)
                                        {
                                            if (skipFirst)
                                            {
                                                skipFirst = false;
                                                innerTds = row.getElementsByTagName("td");
                                            }
                                            else
                                            {
                                                // make a copy of the row
                                                IHTMLDOMNode copiedRow = doc.createElement("tr") as IHTMLDOMNode;
                                                // Each copy gets one empty td per template field;
                                                // attributes and styling of the template cells are
                                                // not carried over.
                                                foreach (string f in fields)
                                                {
                                                    IHTMLDOMNode copiedColumn = doc.createElement("td") as IHTMLDOMNode;
                                                    copiedRow.appendChild(copiedColumn);
                                                }

                                                // append new row to original parent
                                                if (row.parentElement is HTMLTableSectionClass)
                                                {
                                                    // The copy is attached only when the row's parent is
                                                    // a table section such as tbody; otherwise it is
                                                    // filled but never placed in the document.
                                                    HTMLTableSectionClass parent = row.parentElement as HTMLTableSectionClass;
                                                    parent.appendChild(copiedRow);
                                                }
                                                // Switches the fill loop below to the copy's cells.
                                                innerTds = ((HTMLTableRowClass)copiedRow).getElementsByTagName("td");
                                            }

                                            // iterate through the table tds in the row, and replace the inner text with the output
                                            int counter = 0;
                                            // counter advances only on cell objects, keeping
                                            // fields[counter] in step with the template's column
                                            // order.
                                            foreach (IHTMLElement innerTd in innerTds)
                                            {
                                                if (innerTd is HTMLTableCellClass)
                                                {
                                                    HTMLTableCell innerCell = innerTd as HTMLTableCell;
                                                    innerCell.innerText = RendererCommon.GetFieldText(fields[counter], InternalReportType.Simple, item, key);
                                                    ++counter;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
                // Ends the caller's wait for this key.
                htmlParseDone.Set();
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Releases the WaitOne in GenerateHTMLFile that comes before navigation.
        /// </summary>
        private void browser_Initialized(object sender, EventArgs e)
        {
            htmlLoadDone.Set();
        }
    }
}
