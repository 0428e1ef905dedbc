/*
 * Fills a PowerPoint template with report data through Office interop and saves the result as a
 * new presentation. Initialize (or ShowCustomSettingsForm) supplies the template path and output
 * directory. RenderOutput then calls ProcessReport once per project key. Each call opens the
 * template, picks a matrix, simple or comparison handler from the report type, saves to a unique
 * file name and quits PowerPoint. The handlers look for brace-delimited tags such as
 * {scoringmatrix} or {Criteria:Field} in text frames and table cells, and replace them or grow the
 * table around them. DoOutputFile later reopens a saved file in a visible window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Controls;
using System.Windows;


using SPACommon;
using SPACommon.Objects;
using Microsoft.Win32;
using SPAInternal;
using IO = System.IO;

using PPOint = Microsoft.Office.Interop.PowerPoint;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace Renderers
{
	/// <summary>
	/// Keeps the interop objects and settings as instance state, so one instance should render one
	/// report at a time.
	/// </summary>
	public class PowerPointDriver: IOutputRenderer
	{
		/// <summary>
		/// Set by ProcessReport and DoOutputFile for the length of one call; ProcessReport sets it
		/// back to null after quitting PowerPoint.
		/// </summary>
		private Microsoft.Office.Interop.PowerPoint._Application app;
		/// <summary>
		/// Template path from the TemplateFile setting. Null if Initialize got no such key. It is
		/// also the base for the generated output name.
		/// </summary>
		private string fileName = "";
		private string outputDirectory = "";
		private object missing = System.Type.Missing;
		private object otrue = true;
		private object ofalse = false;
		/// <summary>
		/// Tables already expanded by the tag-row logic in ReplaceTextRange, so the other tag cells
		/// in the same table are skipped. It is never cleared, so entries last for the life of the
		/// instance.
		/// </summary>
		private Dictionary<Microsoft.Office.Interop.PowerPoint.Table, Microsoft.Office.Interop.PowerPoint.Table> processedTables = new Dictionary<Microsoft.Office.Interop.PowerPoint.Table, Microsoft.Office.Interop.PowerPoint.Table>();
		/// <summary>
		/// Path of the most recently saved presentation; RenderOutput copies it into the final
		/// report information.
		/// </summary>
		private string outputFileName = "";
		/// <summary>
		/// Message from the most recent failure, exposed through LastError; a successful call does
		/// not reset it.
		/// </summary>
		private string lastError = "";
		public event OutputRequestDelegate OutputRequest;
		public string LastError
		{
			get
			{
				return lastError;
			}
		}

		#region IOutputRenderer Members

		//the filename of the image used on the ribbon
		public string ImageFileName
		{
			get { return "PowerPnt-64.png"; }
		}
		public string SmallImageFileName
		{
			get { return "powerpoint-icon.png"; }
		}
		//The name of the renderer\driver
		public string RendererName
		{
			get { return "PowerPoint"; }
		}
		//The author of this renderer
		public string Author
		{
			get { return Globals.Author; }
		}
		//The company\organization of the author\renderer
		public string Company
		{
			get { return Globals.Author;}
		}
		public string Version
		{
			get { return Globals.Version; }
		}
		//Does this driver require a file (via RenderOutput or RenderOutputAsync) in order to do a DoOutput, DoPrint or DoCopy
		public bool RequiresOutput
		{
			get { return false; }
		}
		//This driver can do Copy to clipboard
		public bool CanCopy
		{
			get { return false; }
		}
		//this driver can do Print output
		public bool CanPrint
		{
			get { return false; }
		}
		//this driver has output to display on a panel
		public bool HasOutputDisplay
		{
			get { return false; }
		}
		//this driver can output a file
		public bool HasOutputFile
		{
			// True because output goes to a file that DoOutputFile can open afterwards.
			get { return true;}
		}
		//Unique identification GUID for this renderer
		public string Id
		{
			get { return "{92E010F0-5618-4c00-B5B4-39D58A4E1894}"; }
		}
		//do the copy action -- if CanCopy is true
		public void DoCopy()
		{
		}
		//do the print action -- if CanPrint is true
		public void DoPrint()
		{
		}
		public bool HasCustomSettings
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Lets the user edit TemplateFile and OutputDirectory in a dialog. The dictionary is
		/// changed and true returned only when the dialog is accepted.
		/// </summary>
		public bool ShowCustomSettingsForm(ref Dictionary<string,string> settings)
		{
			string templateFileName = "";
			string outputDirectory = "";
			
			bool retValue = false;

			// TryGetValue sets the local to null when the key is absent, so the dialog may start
			// with null values.
			settings.TryGetValue("TemplateFile", out templateFileName);
			settings.TryGetValue("OutputDirectory", out outputDirectory);


			PowerPointDriverSettings driverSettings = new PowerPointDriverSettings();
			driverSettings.OutputDirectory = outputDirectory;
			driverSettings.TemplateDocument = templateFileName;
			bool? result = driverSettings.ShowDialog();
			
			// GetValueOrDefault(false) is true only when the dialog returned true; cancel or close
			// leaves the settings untouched and returns false.
			if (result.GetValueOrDefault(false) && result != null)
			{
				templateFileName = driverSettings.TemplateDocument;
				outputDirectory = driverSettings.OutputDirectory;

				settings["TemplateFile"] = driverSettings.TemplateDocument;
				settings["OutputDirectory"] = driverSettings.OutputDirectory;
				
				retValue = true;
			}

			return retValue;


		}
		/// <summary>
		/// Copies the two settings into fields. Missing keys leave them null, yet it still returns
		/// true.
		/// </summary>
		public bool Initialize(Dictionary<string,string> settings)
		{
			settings.TryGetValue("TemplateFile", out fileName);
			settings.TryGetValue("OutputDirectory", out outputDirectory);
				
			return true;
		}

		public bool RenderOutput(ReportOutput reportOutput, FinalReportOutputInformation finalReportInformation)
		{
			
			// Checks for PowerPoint before any interop call, so a machine without it gets a clear
			// message instead of a COM failure.
			if (!OfficeUtils.IsPowerPointInstalled())
			{
				lastError = "Could not find a Microsoft PowerPoint installation";
				return false;
			}



			// One output file per project key. The first failing key stops the loop and returns
			// false, leaving files from earlier keys on disk.
			foreach (string key in reportOutput.ProjectKeys)
			{
				if (!ProcessReport(reportOutput, key))
				{
					return false;
				}
				// Overwritten on each pass, so with several keys only the last file name is
				// reported.
				finalReportInformation.FileName = outputFileName;
			}

			return true;
		}
		#region ProcessReport
		/// <summary>
		/// Opens the template for one key, fills it, saves a copy and shuts PowerPoint down. It
		/// returns false, with lastError set, if the connection, the open, the report type or the
		/// handler fails.
		/// </summary>
		private bool ProcessReport(ReportOutput reportOutput, string key)
		{
			bool error = false;
			//Determine how to get access to the document
			app = OfficeUtils.GetPowerPointInstance();
			if (!error)
			{
				if (app != null)
				{
					// The application is made visible, although the presentation is opened without
					// a window.
					app.Visible = MsoTriState.msoTrue;
					// The arguments are read-only true, untitled false and with-window false. The
					// template itself is never written; SaveAs writes to a new path.
					Presentation presentation = app.Presentations.Open(fileName, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);


					// The unique name comes from the template name and its extension, so a .pptx
					// template yields a .pptx-named output in outputDirectory.
					outputFileName = RendererCommon.GenerateUniqueFileName(fileName, outputDirectory, Path.GetExtension(fileName));

					if (presentation == null)
					{
						this.lastError = "Error opening presentation template: " + fileName;
						app.Quit();
						return false;
					}
					else
					{
						bool retValue = false;
                        // An ID absent from the lookup table is rejected here, before the switch,
                        // with its own message.
                        if (!ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId))
                        {
                            this.lastError = "Unsupported report type of ID: " + reportOutput.ReportTypeId;
                            presentation.Close();
                            app.Quit();
                            return false;
                        }
                        InternalReportType internalReportType = ReportTypeIds.ReportType[reportOutput.ReportTypeId];
						// The comparison handler takes no key because it reads scores for every
						// project from FullScoresByProject.
						switch (internalReportType)
						{
							case InternalReportType.Matrix:
                                retValue = this.ProcessMatrixReport(presentation, reportOutput, key);
								break;
							case InternalReportType.Simple:
                                retValue = this.ProcessSimpleReport(presentation, reportOutput, key);
								break;
                            case InternalReportType.Comparison:
                                retValue = this.ProcessComparisonReport(presentation, reportOutput);
                                break;
							default:
								this.lastError = "Report type " + reportOutput.ReportTypeId + " is not supported by this output driver.";
								presentation.Close();
								app.Quit();
								return false;
						}
						// Saving runs even when the handler returned false, so a partly filled
						// presentation can still be written before false is returned.
						try
						{
							presentation.SaveAs(outputFileName, PpSaveAsFileType.ppSaveAsPresentation, MsoTriState.msoTrue);
						}
						finally
						{
							presentation.Close();
							app.Quit();
							this.app = null;
						}
						if (!retValue)
						{
							return false;
						}
					}
				}
				else
				{
					error = true;
					this.lastError = "Unable to connect to PowerPoint instance";
				}
			}

			return !error;
		}
		#endregion ProcessReport
		#region MatrixReport
		/// <summary>
		/// Replaces a table cell holding {scoringmatrix} with a cross-tab. Items with a positive
		/// ColumnNumber become headers along the first row. Items with a positive RowNumber become
		/// appended rows. Each inner cell counts the ids matched by both items for the given key.
		/// Any exception, such as a missing key in Score, is caught and turned into false with the
		/// message in lastError.
		/// </summary>
		private bool ProcessMatrixReport(Presentation presentation, ReportOutput reportOutput, string key)
		{
            bool returnValue = true;
            try
            {
                foreach (Slide slide in presentation.Slides)
                {
                    foreach (Shape shape in slide.Shapes)
                    {
                        if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            foreach (Row row in shape.Table.Rows)
                            {
                                foreach (Cell cell in row.Cells)
                                {
                                    if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {

                                        char[] curlyBraceTrim = { '{', '}'};
                                        TextRange textRange = cell.Shape.TextFrame.TextRange;
                                        if (cell.Shape.TextFrame.TextRange.Text != null)
                                        {
                                            // A tag is text that starts with '{' and ends with
                                            // '}'. Trim strips every leading and trailing brace,
                                            // so "{{ScoringMatrix}}" also matches after ToLower.
                                            if (cell.Shape.TextFrame.TextRange.Text.StartsWith("{") && cell.Shape.TextFrame.TextRange.Text.EndsWith("}"))
                                            {
                                                string tagName = textRange.Text.Trim(curlyBraceTrim);
                                                tagName = tagName.ToLower();
                                                if (tagName == "scoringmatrix")
                                                {
                                                    Table table = shape.Table;
                                                    //do the whole ball of wax HERE!!
                                                    var columnOutputItems = reportOutput.OutputItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();
                                                    var rowOutputItems = reportOutput.OutputItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();

                                                    // The tag cell is cleared so it becomes the empty
                                                    // top-left corner of the matrix.
                                                    cell.Shape.TextFrame.TextRange.Text = "";

                                                    foreach (ReportOutputItem columnOutputItem in columnOutputItems)
                                                    {
                                                        // -1 appends the column at the right end of the
                                                        // table; only its first cell receives the criteria
                                                        // name.
                                                        Microsoft.Office.Interop.PowerPoint.Column column = table.Columns.Add(-1);
                                                        column.Cells[1].Shape.TextFrame.TextRange.Text = columnOutputItem.Criteria.Name;
                                                    }
                                                    //now the rows
                                                    foreach (ReportOutputItem rowOutputItem in rowOutputItems)
                                                    {
                                                        // Cell 1 holds the row label, so the counts start at
                                                        // cell 2 and follow the same order as the header
                                                        // columns.
                                                        int cellNo = 1;
                                                        Microsoft.Office.Interop.PowerPoint.Row pptRow = table.Rows.Add(-1);
                                                        pptRow.Cells[1].Shape.TextFrame.TextRange.Text = rowOutputItem.Criteria.Name;
                                                        //and the columns
                                                        foreach (ReportOutputItem columnOutputItem in columnOutputItems)
                                                        {
                                                            cellNo++;
                                                            List<string> rowMatchedIds = rowOutputItem.Score[key].MatchedIds;
                                                            // Counts ids present in both lists. For example, row
                                                            // ids {a,b,c} and column ids {b,c,d} give "2"; a
                                                            // duplicate id in the row list is counted twice.
                                                            List<string> matchedInBoth = rowMatchedIds.Where(v => columnOutputItem.Score[key].MatchedIds.Contains(v)).ToList();
                                                            pptRow.Cells[cellNo].Shape.TextFrame.TextRange.Text = matchedInBoth.Count.ToString();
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
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                this.lastError = ex.Message;
            }
            return returnValue;
		}
		#endregion MatrixReport
        #region ComparisonReport
        /// <summary>
        /// Builds the same kind of table for comparing projects. It adds one column per project key
        /// of the first output item and one row per output item, showing that item's raw score in
        /// each project.
        /// </summary>
        private bool ProcessComparisonReport(Presentation presentation, ReportOutput reportOutput)
        {
            bool returnValue = true;
            try
            {
                foreach (Slide slide in presentation.Slides)
                {
                    foreach (Shape shape in slide.Shapes)
                    {
                        if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            foreach (Row row in shape.Table.Rows)
                            {
                                foreach (Cell cell in row.Cells)
                                {
                                    if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {

                                        char[] curlyBraceTrim = { '{', '}' };
                                        TextRange textRange = cell.Shape.TextFrame.TextRange;
                                        if (cell.Shape.TextFrame.TextRange.Text != null)
                                        {
                                            if (cell.Shape.TextFrame.TextRange.Text.StartsWith("{") && cell.Shape.TextFrame.TextRange.Text.EndsWith("}"))
                                            {
                                                string tagName = textRange.Text.Trim(curlyBraceTrim);
                                                tagName = tagName.ToLower();
                                                if (tagName == "scoringmatrix")
                                                {
                                                    Table table = shape.Table;
                                                    //do the whole ball of wax HERE!!
                                                    cell.Shape.TextFrame.TextRange.Text = "";

                                                    List<string> projectNames = new List<string>();
                                                    // Project names come only from the first item. An
                                                    // empty OutputItems makes this index throw, which
                                                    // the catch below turns into false.
                                                    foreach (string projectName in reportOutput.OutputItems[0].FullScoresByProject.Keys)
                                                    {
                                                        projectNames.Add(projectName);
                                                    }

                                                    foreach (string projectName in projectNames)
                                                    {
                                                        Microsoft.Office.Interop.PowerPoint.Column column = table.Columns.Add(-1);
                                                        // Only the file-name part of the key is shown; for
                                                        // example "a\b\plan.xml" becomes "plan.xml".
                                                        column.Cells[1].Shape.TextFrame.TextRange.Text = Path.GetFileName(projectName);
                                                    }
                                                    //now the rows
                                                    foreach (ReportOutputItem rowOutputItem in reportOutput.OutputItems)
                                                    {
                                                        int cellNo = 1;
                                                        Microsoft.Office.Interop.PowerPoint.Row pptRow = table.Rows.Add(-1);
                                                        pptRow.Cells[1].Shape.TextFrame.TextRange.Text = rowOutputItem.Criteria.Name;
                                                        // Moves past the label cell so the first project
                                                        // lands in cell 2, matching the header added for it.
                                                        cellNo++;
                                                        foreach (string projectName in projectNames)
                                                        {
                                                            // Throws KeyNotFoundException, and so fails the
                                                            // whole report, if a row lacks a project that the
                                                            // first item has.
                                                            List<Score> scoresForProject = rowOutputItem.FullScoresByProject[projectName];

                                                            foreach (Score scoreForProject in scoresForProject)
                                                            {
                                                                // Only the first score whose CriteriaId equals the
                                                                // row criteria's FilterId is written. If none
                                                                // matches, the cell keeps whatever the new row
                                                                // started with.
                                                                if (scoreForProject.CriteriaId == rowOutputItem.Criteria.FilterId)
                                                                {
                                                                    // One decimal place; for example a raw value of 3.46
                                                                    // is shown as "3.5".
                                                                    pptRow.Cells[cellNo].Shape.TextFrame.TextRange.Text = scoreForProject.Raw.ToString("f1");
                                                                    break;
                                                                }
                                                            }
                                                            // One cell per project, whether it has a score for this criteria or not.
                                                            cellNo++;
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
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                this.lastError = ex.Message;
            }
            return returnValue;
        }
        #endregion ComparisonReport
		#region SimpleReport
		/// <summary>
		/// Sends every text frame and every table cell text on every slide through
		/// ReplaceTextRange. It returns false with the exception message if anything throws.
		/// </summary>
		private bool ProcessSimpleReport(Presentation presentation, ReportOutput reportOutput, string key)
		{
            try
            {
                // Tags look up items by criteria name. Two items with the same name make
                // ToDictionary throw, and the whole report then fails.
                Dictionary<string, ReportOutputItem> outputCriteria = reportOutput.OutputItems.ToDictionary(p => p.Criteria.Name, p => p);
                foreach (Slide slide in presentation.Slides)
                {
                    foreach (Shape shape in slide.Shapes)
                    {
                        if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {

                            foreach (Row row in shape.Table.Rows)
                            {
                                foreach (Cell cell in row.Cells)
                                {
                                    if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        TextRange tRange = cell.Shape.TextFrame.TextRange;
                                        ReplaceTextRange(tRange, reportOutput, outputCriteria, shape, key);
                                    }
                                }
                            }
                        }
                        // Checked separately from the table branch, so a shape is handled by
                        // either path that applies to it.
                        if (shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            TextRange tRange = shape.TextFrame.TextRange;
                            ReplaceTextRange(tRange, reportOutput, outputCriteria, shape, key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return false;
            }
            return true;
		}
        /// <summary>
        /// Replaces a text range with the value based on {} tags
        /// </summary>
        /// <param name="textRange"></param>
        /// <param name="reportOutput"></param>
        /// <param name="outputCriteria"></param>
        /// <param name="shape"></param>
        /// <param name="key"></param>
        private void ReplaceTextRange(TextRange textRange, ReportOutput reportOutput, Dictionary<string, ReportOutputItem> outputCriteria, Microsoft.Office.Interop.PowerPoint.Shape shape, string key)
        {
            // Handles a range whose whole text is one tag. "{Criteria:Field}" is replaced in place
            // with that item's field text. A tag without a colon inside a table turns that table's
            // tag row into a template repeated once per output item. Other text is left unchanged.
            if (textRange != null)
            {
                if (textRange.Text != null)
                {
                    if(textRange.Text.Length > 0)
                    {
                        // An unknown report type sets lastError and leaves the text as it is; the
                        // caller carries on with the next range.
                        if (!ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId))
                        {
                            this.lastError = "Unsupported report type of ID: " + reportOutput.ReportTypeId;
                            return;
                        }
                        InternalReportType internalReportType = ReportTypeIds.ReportType[reportOutput.ReportTypeId];

                        char[] curlyBraceTrim = {'{', '}'};
                        string textRangeText = textRange.Text;
                        if (textRangeText.StartsWith("{") && textRangeText.EndsWith("}"))
                        {
                            // The split is at the first colon. For example, "{Cost:Raw}" has its
                            // colon at index 5, so Substring(0,5) is "{Cost" and trims to "Cost",
                            // and the remaining "Raw}" trims to "Raw".
                            int firstColonIndex = textRangeText.IndexOf(":");
                            if (firstColonIndex > -1)
                            {
                                string criteriaName = textRangeText.Substring(0, firstColonIndex).Trim(curlyBraceTrim);
                                string fieldName = textRangeText.Substring(firstColonIndex + 1, textRangeText.Length - (firstColonIndex + 1)).Trim(curlyBraceTrim);
                                // An unknown criteria name leaves the tag text in the slide as it
                                // was.
                                if (outputCriteria.ContainsKey(criteriaName))
                                {
                                    ReportOutputItem outputItem = outputCriteria[criteriaName];
                                    textRange.Text = RendererCommon.GetFieldText(fieldName, internalReportType, outputItem, key);
                                    return;
                                }
                            }
                            else //this has no colon -- could be a simple one-row table output
                            {
                                // A braceless-colon tag outside a table returns without change.
                                // Inside a table, the first such cell seen triggers the expansion
                                // for the whole table.
                                List<string> tagColumns = new List<string>();
                                #region Get Column Tags
                                if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                                {
                                    // Later tag cells of the same table reach this point from the
                                    // caller's loop and stop here, so the table is expanded once.
                                    if (processedTables.ContainsKey(shape.Table))
                                    {
                                        return; //bail out -- we've already processed this table, not need to implement the column logic below!
                                    }
                                    else
                                    {
                                        processedTables.Add(shape.Table, shape.Table);
                                    }

                                    // Every braced cell in the table, in row-then-column order,
                                    // becomes a column tag. Tags from more than one row are all
                                    // gathered into one list.
                                    foreach (Row row in shape.Table.Rows)
                                    {
                                        foreach (Cell cell in row.Cells)
                                        {
                                            if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                            {
                                                if (cell.Shape.TextFrame.TextRange.Text != null)
                                                {
                                                    if (cell.Shape.TextFrame.TextRange.Text.StartsWith("{") && cell.Shape.TextFrame.TextRange.Text.EndsWith("}"))
                                                    {
                                                        tagColumns.Add(cell.Shape.TextFrame.TextRange.Text.Trim(curlyBraceTrim));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    return; //bail out...not something we can deal with
                                }
                                #endregion Get Column Tags
                                #region Find ORIGINAL Start Row
                                //find the row where this source textRange was
                                int startingTableRowNum = 1;
                                // Counts rows up to the first one holding a cell whose text equals
                                // this range's text. For example, a header row followed by the tag
                                // row gives row 2.
                                bool foundFirstRow = false;

                                foreach (Row tableRow in shape.Table.Rows)
                                {
                                    foreach (Cell tableCell in tableRow.Cells)
                                    {
                                        if (tableCell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                        {
                                            if (tableCell.Shape.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue)
                                            {
                                                if (tableCell.Shape.TextFrame.TextRange.Text == textRange.Text) //I'd like better than a string comparison!
                                                {
                                                    foundFirstRow = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // Once a match is found the count stops growing, although the
                                    // outer loop still visits the remaining rows.
                                    if (!foundFirstRow)
                                    {
                                        startingTableRowNum += 1;
                                    }
                                }
                                // No matching row means nothing is written.
                                if (!foundFirstRow)
                                {
                                    return;
                                }
                                #endregion Find ORIGINAL Start Row
                                #region Replace Cells and Add Rows

                                bool firstRow = true;

                                foreach (ReportOutputItem rowOutputItem in reportOutput.OutputItems)
                                {
                                    Row tableRow = null;
                                    
                                    if (firstRow)
                                    {
                                        // The first output item overwrites the tag row itself, so
                                        // the tags disappear from the result.
                                        tableRow = shape.Table.Rows[startingTableRowNum];
                                        firstRow = false;
                                    }
                                    else
                                    {
                                        // Later items go into rows appended at the end of the
                                        // table, which follow any rows below the tag row.
                                        tableRow = shape.Table.Rows.Add(-1);
                                    }
                                    int cellNo = 1;
                                    // Tags are written to cells 1, 2, 3 and so on in list order,
                                    // whatever columns they came from. More tags than columns
                                    // makes the Cells index throw, which ProcessSimpleReport
                                    // reports as a failure.
                                    foreach (string tagColumn in tagColumns)
                                    {
                                        Cell tableCell = tableRow.Cells[cellNo];
                                        tableCell.Shape.TextFrame.TextRange.Text = RendererCommon.GetFieldText(tagColumn, internalReportType, rowOutputItem, key);
                                        cellNo++;
                                    }
                                }
                                #endregion Replace Cells and Add Rows
                            }
                        }
                    }
                }
            }
        }
		#endregion SimpleReport


		#region DoOutputDisplay
		/// <summary>
		/// No panel output; null fits HasOutputDisplay returning false.
		/// </summary>
		public UserControl DoOutputDisplay()
		{
			return null;
		}
		#endregion DoOutputDisplay
	
		#region DoOutputFile
		/// <summary>
		/// Opens an already rendered file for viewing in a new window. PowerPoint is left running,
		/// and the call returns true whenever a PowerPoint instance could be reached.
		/// </summary>
		public bool DoOutputFile(string fileName)
		{
			
			bool returnValue = true;
            app = OfficeUtils.GetPowerPointInstance();
			if (app == null)
			{
				lastError = "Error connecting to PowerPoint";
				return false;
			}

			app.Visible = MsoTriState.msoTrue;

			// Opened writable and without a window; NewWindow below then shows it.
			Presentation presentation = app.Presentations.Open(fileName, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoFalse);

			if (presentation != null)
			{
				presentation.NewWindow();
			}

		
			return returnValue;

		}
		#endregion DoOutputFile
		#endregion
	}
	#region homegrown functions
	public class RendererUtils
    {
        /// <summary>
        /// Expects a MemoryStream holding a binary-formatted ReportOutput. Any other argument type
        /// throws InvalidCastException, and another serialized type yields null through the as
        /// cast.
        /// </summary>
        public static ReportOutput DeserializeReportObject(object xmlOutput)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            return formatter.Deserialize((MemoryStream)xmlOutput) as ReportOutput;
        }

       /// <summary>
       /// Encodes the string as UTF-8 bytes without a byte-order mark; a null string throws
       /// ArgumentNullException.
       /// </summary>
       public static byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }
   }
	#endregion homegrown functions
}
