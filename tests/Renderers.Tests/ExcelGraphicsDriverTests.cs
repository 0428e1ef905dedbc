/*
 * Checks the Excel renderer end to end against real workbooks. Each test initializes the driver
 * with template settings and renders a TestData report. It then reads cell values and hyperlinks
 * back from whichever workbook is active in the shared Excel instance. Matrix, simple and
 * comparison layouts are covered, along with the task sheets linked from scored cells, reopening
 * an output through DoOutputFile, numbered output names and the messages left in LastError.
 * Expected numbers follow from the matched task ids that TestData gives each criteria.
 */
using System.IO;
using SPACommon.Objects;
using SPAInternal;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Renderers.Tests
{
    public class ExcelGraphicsDriverTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own empty temp
        /// directory; that is why the first render in a test is expected to carry the suffix _1.
        /// </summary>
        private readonly string outputDirectory = Directory.CreateTempSubdirectory().FullName;
        private readonly ExcelGraphicsDriver driver = new ExcelGraphicsDriver();
        private readonly FinalReportOutputInformation information = new FinalReportOutputInformation();

        /// <summary>
        /// Initialize runs before every render with fresh settings, so one driver can render twice
        /// or switch templates; RenderOutput fills information, whose FileName later asserts read.
        /// </summary>
        private bool Render(ReportOutput report, string template, bool createTaskSheets = false)
        {
            driver.Initialize(TestData.Settings(template, outputDirectory, createTaskSheets));
            return driver.RenderOutput(report, information);
        }

        /// <summary>
        /// Reads from the active workbook rather than from information.FileName, so the asserts see
        /// whatever the last render or DoOutputFile left in front.
        /// </summary>
        private static Excel.Worksheet Sheet(string name)
        {
            return OfficeUtils.GetExcelInstance().ActiveWorkbook.Worksheets[name] as Excel.Worksheet;
        }

        /// <summary>
        /// Excel's Cells is 1-based: row 3, column 2 is B3.
        /// </summary>
        private static Excel.Range Cell(string sheet, int row, int column)
        {
            return Sheet(sheet).Cells[row, column] as Excel.Range;
        }

        [Fact]
        public void MatrixCountsTheTasksThatARowAndAColumnShareAndLinksTheirSheet()
        {
            // Missing Logic {1,2,3} and Negative Float {2,3,4} share 2 and 3, giving 2 at B4.
            // Missing Logic and Hard Constraints {3,9} share only 3, giving 1 at C4. Negative
            // Float against itself gives 3 at B5.
            Assert.True(Render(TestData.Report(2), "Matrix.xlsx", true), driver.LastError);

            // {x-axis} is B3 and {y-axis} A4 in the template.
            Assert.Equal("Negative Float", Cell("Sheet1", 3, 2).Value2);
            Assert.Equal("Hard Constraints", Cell("Sheet1", 3, 3).Value2);
            Assert.Equal("Missing Logic", Cell("Sheet1", 4, 1).Value2);
            Assert.Equal("2", Cell("Sheet1", 4, 2).Value2);
            Assert.Equal("1", Cell("Sheet1", 4, 3).Value2);
            Assert.Equal("Negative Float", Cell("Sheet1", 5, 1).Value2);
            Assert.Equal("3", Cell("Sheet1", 5, 2).Value2);
            // The linked sheet is named row criteria first, then column criteria; its row 1 is the
            // header, and task 3, the second shared id, sits in row 3.
            Assert.Equal("'Missing Logic-Negative Float'!A1", Cell("Sheet1", 4, 2).Hyperlinks[1].SubAddress);
            Assert.Equal("Unique ID", Cell("Missing Logic-Negative Float", 1, 1).Value2);
            Assert.Equal("3", Cell("Missing Logic-Negative Float", 3, 1).Value2);
            Assert.Equal("Task 3", Cell("Missing Logic-Negative Float", 3, 2).Value2);
        }

        [Fact]
        public void SimpleFillsCriteriaCellsAndRepeatsTheHeaderRowPerItem()
        {
            ReportOutput report = TestData.Report(1);
            // The item's Score entry and its FullScoresByProject list hold the same Score object,
            // so both see this zero.
            report.OutputItems[1].Score[TestData.Alpha].Raw = 0;
            Assert.True(Render(report, "Simple.xlsx", true), driver.LastError);

            // B2 and B3 carry the first item's raw score, 3 ids × 1.5 = 4.5, and its description.
            Assert.Equal("4.5", Cell("Sheet1", 2, 2).Value2);
            Assert.Equal("Missing Logic check", Cell("Sheet1", 3, 2).Value2);
            Assert.Equal("Criteria", Cell("Sheet1", 5, 1).Value2);
            string[] names = { "Missing Logic", "Negative Float", "Hard Constraints" };
            for (int i = 0; i < names.Length; i++)
            {
                Assert.Equal(names[i], Cell("Sheet1", 6 + i, 1).Value2);
                Assert.Equal(names[i] + " check", Cell("Sheet1", 6 + i, 2).Value2);
            }
            // Hard Constraints matched two ids, 3 and 9, so its raw score is 2 × 1.5 = 3.0; row 9
            // stays empty because there are only three items.
            Assert.Equal("2", Cell("Sheet1", 8, 3).Value2);
            Assert.Equal("3.0", Cell("Sheet1", 8, 4).Value2);
            Assert.Null(Cell("Sheet1", 9, 1).Value2);
            // A scored row links to its own task sheet; the row whose score is 0 has no link.
            Assert.Equal("'Missing Logic'!A1", Cell("Sheet1", 6, 1).Hyperlinks[1].SubAddress);
            Assert.Equal(0, Cell("Sheet1", 7, 1).Hyperlinks.Count);
            Assert.Equal("'Hard Constraints'!A1", Cell("Sheet1", 8, 1).Hyperlinks[1].SubAddress);
        }

        [Fact]
        public void ComparisonPutsAColumnPerProjectAndEachRawScore()
        {
            ReportOutput report = TestData.ComparisonReport();
            // In C#, "\\" is a single backslash; the name also holds brackets, a colon, a slash, a
            // question mark and asterisks, none of which Excel allows in a sheet name.
            report.OutputItems[0].Criteria.Name = "Late [critical]: open/closed? *all* \\ tasks";
            // Alpha has no score for Negative Float: its cell stays empty, Bravo's stays under Bravo.
            report.OutputItems[1].FullScoresByProject[TestData.Alpha].Clear();

            // The Matrix template is reused because a comparison also needs the x and y axis
            // cells, as the error cases show.
            Assert.True(Render(report, "Matrix.xlsx", true), driver.LastError);

            Assert.Equal("Alpha.mpp", Cell("Sheet1", 3, 2).Value2);
            Assert.Equal("Bravo.mpp", Cell("Sheet1", 3, 3).Value2);
            Assert.Equal("Hard Constraints", Cell("Sheet1", 6, 1).Value2);
            // With task sheets each score is shown as the text of its link.
            Assert.Equal("3", Cell("Sheet1", 6, 2).Value2);
            // Bravo's list starts with a score for criteria 99 worth 7, so 1.5 shows that the
            // score whose CriteriaId matches the FilterId is chosen rather than the first one.
            Assert.Equal("1.5", Cell("Sheet1", 6, 3).Value2);
            Assert.Null(Cell("Sheet1", 6, 4).Value2);
            Assert.Null(Cell("Sheet1", 5, 2).Value2);
            Assert.Equal("1.5", Cell("Sheet1", 5, 3).Value2);
            // The first criteria's two task sheets: forbidden characters dropped, cut to 31
            // characters, and the second one numbered.
            Assert.Equal("'Late critical openclosed all  t'!A1", Cell("Sheet1", 4, 2).Hyperlinks[1].SubAddress);
            Assert.Equal("'Late critical openclosed al (2)'!A1", Cell("Sheet1", 4, 3).Hyperlinks[1].SubAddress);
            // This second sheet belongs to Bravo, whose only matched task is 5, placed below the
            // header in row 2.
            Assert.Equal("Task 5", Cell("Late critical openclosed al (2)", 2, 2).Value2);
        }

        [Fact]
        public void DoOutputFileBringsTheRenderedWorkbookForwardAndOpensAnother()
        {
            Assert.True(Render(TestData.Report(2), "Matrix.xlsx"));

            // A fresh driver that was never initialized is enough to bring an existing file
            // forward.
            Assert.True(new ExcelGraphicsDriver().DoOutputFile(information.FileName));
            Assert.Equal(information.FileName, OfficeUtils.GetExcelInstance().ActiveWorkbook.FullName);
            Assert.Equal("Negative Float", Cell("Sheet1", 3, 2).Value2);

            string other = Path.Combine(outputDirectory, "Other.xlsx");
            File.Copy(TestData.Template("Matrix.xlsx"), other);
            Assert.True(new ExcelGraphicsDriver().DoOutputFile(other));
            Assert.Equal(other, OfficeUtils.GetExcelInstance().ActiveWorkbook.FullName);
            // The copied template was never rendered, so its placeholder still shows; this proves
            // the new workbook, not the earlier one, is active.
            Assert.Equal("{x-axis}", Cell("Sheet1", 3, 2).Value2);
        }

        [Fact]
        public void ASecondRenderOfATemplateGetsTheNextFileName()
        {
            Assert.True(Render(TestData.Report(2), "Matrix.xlsx"));
            // Same template and same directory, so the second output is numbered 2 and does not
            // overwrite the first.
            Assert.Equal(Path.Combine(outputDirectory, "Matrix_1.xlsx"), information.FileName);
            Assert.True(Render(TestData.Report(2), "Matrix.xlsx"));
            Assert.Equal(Path.Combine(outputDirectory, "Matrix_2.xlsx"), information.FileName);
        }

        [Theory]
        [InlineData(2, null, "No output template file defined.")]
        [InlineData(2, "Missing.xlsx", "Unable to locate template file ")]
        [InlineData(9, "Matrix.xlsx", "Report type ID:9 is not supported by this output driver.")]
        [InlineData(2, "Simple.xlsx", "For a matrix report the starting x and y axis must be defined.")]
        [InlineData(3, "Simple.xlsx", "For a comparison report the starting x and y axis must be defined.")]
        [InlineData(3, "Matrix.xlsx", "No report items to generate")]
        [InlineData(1, "Simple.xlsx", "An item with the same key has already been added.")]
        public void ErrorsAreReportedInLastError(int reportTypeId, string template, string error)
        {
            // Each row names the first check expected to fail: a null template leaves TemplateFile
            // out of Settings, then a missing path, an unknown type, an axis-less template for a
            // matrix or comparison, an empty item list and a duplicated item.
            ReportOutput report = TestData.Report(reportTypeId);
            if (error == "No report items to generate")
            {
                report.OutputItems.Clear();
            }
            if (reportTypeId == 1)
            {
                // Adding the first item again is expected to fail with the duplicate-key message
                // of .NET's Dictionary.
                report.OutputItems.Add(report.OutputItems[0]);
            }

            Assert.False(Render(report, template));
            // StartsWith is used because some messages go on after the checked prefix, such as the
            // missing template's path.
            Assert.StartsWith(error, driver.LastError);
        }
    }
}
