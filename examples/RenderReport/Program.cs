/*
 * Runs one report through a renderer from the command line and prints what Office then holds. The
 * first argument picks the renderer by RendererName in any case, the second names the JSON of a
 * ReportOutput, and the rest become the settings. Initialize, RenderOutput and DoOutputFile run in
 * that order, each only if the one before succeeded. The first failure prints LastError and exits
 * with 1, and bad arguments exit with 2. Excel output is read back from the Excel application that
 * OfficeUtils caches, and PowerPoint output by opening the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Office.Core;
using Renderers;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace RenderReport
{
    /// <summary>
    /// Does SPA's part for one report: reads a ReportOutput from JSON, renders it with the named
    /// renderer and its settings, opens the output file as SPA does, and prints what Office shows.
    /// Usage: RenderReport &lt;Excel|PowerPoint&gt; &lt;report.json&gt; Key=Value...
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: RenderReport <Excel|PowerPoint> <report.json> Key=Value...");
                return 2;
            }
            IOutputRenderer renderer = new IOutputRenderer[] { new ExcelGraphicsDriver(), new PowerPointDriver() }
                .FirstOrDefault(r => String.Equals(r.RendererName, args[0], StringComparison.OrdinalIgnoreCase));
            if (renderer == null)
            {
                Console.Error.WriteLine("No renderer named " + args[0]);
                return 2;
            }
            ReportOutput report = JsonSerializer.Deserialize<ReportOutput>(File.ReadAllText(args[1]));
            // Each argument splits at its first '=' only, so Title=a=b gives Title with a=b, and a
            // bare Flag gives Flag with an empty value; a repeated key makes ToDictionary throw.
            Dictionary<string, string> settings = args.Skip(2).Select(a => a.Split('=', 2))
                .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "");

            FinalReportOutputInformation information = new FinalReportOutputInformation();
            // RenderOutput fills information.FileName, which the steps below use.
            if (!renderer.Initialize(settings) || !renderer.RenderOutput(report, information))
            {
                Console.WriteLine("Error: " + renderer.LastError);
                return 1;
            }
            Console.WriteLine("Output file: " + information.FileName);
            if (!renderer.DoOutputFile(information.FileName))
            {
                Console.WriteLine("Error: " + renderer.LastError);
                return 1;
            }
            if (renderer is ExcelGraphicsDriver)
            {
                // GetExcelInstance returns the same static application on each call, so
                // ActiveWorkbook reads from the instance the renderer was given.
                PrintWorkbook(OfficeUtils.GetExcelInstance().ActiveWorkbook);
            }
            else
            {
                // GetPowerPointInstance makes a new application each time, so the file is opened
                // again here, read-only.
                PrintPresentation(OfficeUtils.GetPowerPointInstance().Presentations.Open(information.FileName, MsoTriState.msoTrue));
            }
            return 0;
        }

        private static void PrintWorkbook(Excel.Workbook workbook)
        {
            Console.WriteLine("Excel shows " + workbook.FullName);
            foreach (Excel.Worksheet sheet in workbook.Worksheets)
            {
                Console.WriteLine("Sheet " + sheet.Name);
                // The null check below skips empty cells of the used rectangle.
                foreach (Excel.Range cell in sheet.UsedRange)
                {
                    if (cell.Value2 != null)
                    {
                        // Hyperlinks is 1-based, and only the first link's place inside the
                        // workbook is printed.
                        string link = cell.Hyperlinks.Count > 0 ? "  -> " + cell.Hyperlinks[1].SubAddress : "";
                        Console.WriteLine("  " + cell.get_Address() + "  " + cell.Value2 + link);
                    }
                }
            }
        }

        private static void PrintPresentation(PowerPoint.Presentation presentation)
        {
            int number = 1;
            foreach (PowerPoint.Slide slide in presentation.Slides)
            {
                Console.WriteLine("Slide " + number++);
                foreach (PowerPoint.Shape shape in slide.Shapes)
                {
                    if (shape.HasTextFrame == MsoTriState.msoTrue)
                    {
                        Console.WriteLine("  Text: " + shape.TextFrame.TextRange.Text);
                    }
                    if (shape.HasTable == MsoTriState.msoTrue)
                    {
                        foreach (PowerPoint.Row row in shape.Table.Rows)
                        {
                            IEnumerable<string> texts = row.Cells.Cast<PowerPoint.Cell>().Select(c => c.Shape.TextFrame.TextRange.Text);
                            Console.WriteLine("  Row: " + String.Join(" | ", texts));
                        }
                    }
                }
            }
            // The presentation opened above is closed here, while the workbook stays open.
            presentation.Close();
        }
    }
}
