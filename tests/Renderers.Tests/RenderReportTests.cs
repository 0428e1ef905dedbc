/*
 * Runs the console program's Main as a user would: it passes the output format, a sample report
 * file and key=value settings, captures everything printed, and checks the exit code, the output
 * file name and one listed matrix cell with its link.
 */
using System;
using System.IO;
using Xunit;

namespace Renderers.Tests
{
    public class RenderReportTests
    {
        [Fact]
        public void TheStartRendersASampleReportAndPrintsWhatExcelShows()
        {
            string outputDirectory = Directory.CreateTempSubdirectory().FullName;
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            int exitCode;
            try
            {
                exitCode = RenderReport.Program.Main(new[]
                {
                    "Excel", Path.Combine(AppContext.BaseDirectory, "reports", "matrix.json"),
                    "TemplateFile=" + TestData.Template("Matrix.xlsx"), "OutputDirectory=" + outputDirectory, "CreateTaskSheets=True"
                });
            }
            finally
            {
                // Restored in finally so that a throwing Main does not leave later tests writing
                // into this StringWriter.
                Console.SetOut(console);
            }

            Assert.Equal(0, exitCode);
            // The second project's file is the last one written and the one shown.
            Assert.Contains("Output file: " + Path.Combine(outputDirectory, "Matrix_2.xlsx"), output.ToString());
            // The listed line gives the cell address, its value and its hyperlink target.
            Assert.Contains("  $B$5  2  -> 'Negative Float-Negative Float'!A1", output.ToString());
        }
    }
}
