using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SPACommon;
using SPACommon.Objects;
using Xunit;

// The Excel stand-in is one shared application, as Excel is for SPA: tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renderers.Tests
{
    /// <summary>
    /// Reports as SPA hands them to a renderer, for the criteria that the example templates name.
    /// </summary>
    internal static class TestData
    {
        public const string Alpha = "projects/Alpha.mpp";
        public const string Bravo = "projects/Bravo.mpp";

        public static string Template(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "templates", name);
        }

        public static Dictionary<string, string> Settings(string template, string outputDirectory, bool createTaskSheets = false)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>
            {
                ["OutputDirectory"] = outputDirectory,
                ["CreateTaskSheets"] = createTaskSheets.ToString()
            };
            if (template != null)
            {
                settings["TemplateFile"] = Template(template);
            }
            return settings;
        }

        /// <summary>An item scored for Alpha: the ids given are its matched tasks, and 1.5 per id its raw score.</summary>
        public static ReportOutputItem Item(string name, int row, int column, int filterId, params string[] ids)
        {
            Score score = new Score
            {
                CriteriaId = filterId,
                Raw = ids.Length * 1.5,
                MatchedIds = ids.ToList(),
                MatchedTasks = ids.Select(id => new TaskInformation { UniqueIdentifier = id, Name = "Task " + id }).ToList()
            };
            return new ReportOutputItem
            {
                Criteria = new Criteria { Name = name, Description = name + " check", FilterId = filterId },
                RowNumber = row,
                ColumnNumber = column,
                Score = { [Alpha] = score },
                FullScoresByProject = { [Alpha] = new List<Score> { score } }
            };
        }

        /// <summary>
        /// Missing Logic is a row, Negative Float a row and a column, Hard Constraints a column.
        /// They share tasks 2 and 3 (Missing Logic, Negative Float) and 3 (all three).
        /// </summary>
        public static ReportOutput Report(int reportTypeId)
        {
            return new ReportOutput
            {
                ReportTypeId = reportTypeId,
                ProjectKeys = { Alpha },
                OutputItems =
                {
                    Item("Missing Logic", 1, 0, 11, "1", "2", "3"),
                    Item("Negative Float", 2, 1, 12, "2", "3", "4"),
                    Item("Hard Constraints", 0, 2, 13, "3", "9")
                }
            };
        }

        /// <summary>The report with Bravo's scores too; Bravo's list holds a score of another criteria.</summary>
        public static ReportOutput ComparisonReport()
        {
            ReportOutput report = Report(3);
            foreach (ReportOutputItem item in report.OutputItems)
            {
                item.FullScoresByProject[Bravo] = new List<Score>
                {
                    new Score { CriteriaId = 99, Raw = 7 },
                    new Score { CriteriaId = item.Criteria.FilterId, Raw = 1.5, MatchedTasks = { new TaskInformation { UniqueIdentifier = "5", Name = "Task 5" } } }
                };
            }
            return report;
        }
    }
}
