/*
 * Checks the PowerPoint renderer by rendering TestData reports into templates, then reopening the
 * saved presentation and listing its texts in slide and shape order. The expected lists use the
 * same numbers as the Excel tests: matrix counts of shared task ids, simple rows of raw scores and
 * a comparison column per project. The _1 output name and the unknown-type message are checked
 * too.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using SPACommon.Objects;
using Xunit;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Renderers.Tests
{
    public class PowerPointDriverTests
    {
        private readonly string outputDirectory = Directory.CreateTempSubdirectory().FullName;
        private readonly PowerPointDriver driver = new PowerPointDriver();
        private readonly FinalReportOutputInformation information = new FinalReportOutputInformation();

        private bool Render(ReportOutput report, string template)
        {
            driver.Initialize(TestData.Settings(template, outputDirectory));
            return driver.RenderOutput(report, information);
        }

        /// <summary>The saved presentation's texts: "Text: ..." per text box, "a | b" per table row.</summary>
        private List<string> SavedTexts()
        {
            List<string> texts = new List<string>();
            // The file is opened in a new application after rendering, so the asserts read what
            // was written to information.FileName.
            PowerPoint.Presentation presentation = new PowerPoint.Application().Presentations.Open(information.FileName);
            foreach (PowerPoint.Slide slide in presentation.Slides)
            {
                foreach (PowerPoint.Shape shape in slide.Shapes)
                {
                    if (shape.HasTextFrame == MsoTriState.msoTrue)
                    {
                        texts.Add("Text: " + shape.TextFrame.TextRange.Text);
                    }
                    if (shape.HasTable == MsoTriState.msoTrue)
                    {
                        foreach (PowerPoint.Row row in shape.Table.Rows)
                        {
                            // Each table row becomes its cells' texts joined by " | ", so an empty
                            // cell shows as two spaces between the bars, as in the comparison
                            // test.
                            texts.Add(string.Join(" | ", row.Cells.Cast<PowerPoint.Cell>().Select(c => c.Shape.TextFrame.TextRange.Text)));
                        }
                    }
                }
            }
            presentation.Close();
            return texts;
        }

        [Fact]
        public void MatrixAddsAColumnAndARowPerCriteriaWithTheSharedIdCount()
        {
            Assert.True(Render(TestData.Report(2), "Matrix.pptx"), driver.LastError);

            Assert.Equal(Path.Combine(outputDirectory, "Matrix_1.pptx"), information.FileName);
            // The corner header cell is empty. Missing Logic meets Negative Float in {2,3} and
            // Hard Constraints in {3}. Negative Float {2,3,4} shares all three ids with itself and
            // only 3 with Hard Constraints {3,9}.
            Assert.Equal(new[]
            {
                "Text: Scoring matrix",
                " | Negative Float | Hard Constraints",
                "Missing Logic | 2 | 1",
                "Negative Float | 3 | 1"
            }, SavedTexts());
        }

        [Fact]
        public void SimpleReplacesTheTextBoxAndFillsATableRowPerItem()
        {
            Assert.True(Render(TestData.Report(1), "Simple.pptx"), driver.LastError);

            // The template's text box takes the first item's description, and each row pairs a
            // criteria name with its raw score: 3 ids × 1.5 = 4.5 and 2 ids × 1.5 = 3.0.
            Assert.Equal(new[]
            {
                "Text: Missing Logic check",
                "Criteria | Score",
                "Missing Logic | 4.5",
                "Negative Float | 4.5",
                "Hard Constraints | 3.0"
            }, SavedTexts());
        }

        [Fact]
        public void ComparisonAddsAColumnPerProjectAndEachRawScore()
        {
            ReportOutput report = TestData.ComparisonReport();
            // Clearing Alpha's scores for Negative Float leaves that cell empty, while Bravo shows
            // 1.5 from its matching score rather than the criteria 99 score of 7 listed first.
            report.OutputItems[1].FullScoresByProject[TestData.Alpha].Clear();
            Assert.True(Render(report, "Matrix.pptx"), driver.LastError);

            Assert.Equal(new[]
            {
                "Text: Scoring matrix",
                " | Alpha.mpp | Bravo.mpp",
                "Missing Logic | 4.5 | 1.5",
                "Negative Float |  | 1.5",
                "Hard Constraints | 3.0 | 1.5"
            }, SavedTexts());
        }

        [Fact]
        public void DoOutputFileOpensTheSavedPresentation()
        {
            Assert.True(Render(TestData.Report(2), "Matrix.pptx"));

            // Only the return value is checked: a new driver opens the file the render saved.
            Assert.True(new PowerPointDriver().DoOutputFile(information.FileName));
        }

        [Fact]
        public void AnUnknownReportTypeFailsWithItsMessage()
        {
            Assert.False(Render(TestData.Report(9), "Matrix.pptx"));
            // This wording differs from the Excel driver's message for the same type.
            Assert.Equal("Unsupported report type of ID: 9", driver.LastError);
        }
    }
}
