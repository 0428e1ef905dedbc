using System;
using System.Collections.Generic;

namespace SPACommon.Objects
{
    /// <summary>
    /// The result of a report run: one item per criteria, scored for each project.
    /// </summary>
    [Serializable]
    public class ReportOutput
    {
        public int ReportTypeId { get; set; }
        public List<string> ProjectKeys { get; set; } = new List<string>();
        public List<ReportOutputItem> OutputItems { get; set; } = new List<ReportOutputItem>();
    }

    [Serializable]
    public class ReportOutputItem
    {
        public Criteria Criteria { get; set; }
        public int RowNumber { get; set; }
        public int ColumnNumber { get; set; }
        /// <summary>The score of this criteria, by project key.</summary>
        public Dictionary<string, Score> Score { get; set; } = new Dictionary<string, Score>();
        /// <summary>Every score of this item, by project file path.</summary>
        public Dictionary<string, List<Score>> FullScoresByProject { get; set; } = new Dictionary<string, List<Score>>();
    }

    [Serializable]
    public class Criteria
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int FilterId { get; set; }
        public double Threshold1 { get; set; }
        public double Threshold2 { get; set; }
        public string GradeType { get; set; }
    }

    [Serializable]
    public class Score
    {
        public int CriteriaId { get; set; }
        public double Raw { get; set; }
        public List<string> MatchedIds { get; set; } = new List<string>();
        public List<TaskInformation> MatchedTasks { get; set; } = new List<TaskInformation>();
    }

    [Serializable]
    public class FinalReportOutputInformation
    {
        public string FileName { get; set; }
    }
}
