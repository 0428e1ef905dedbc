using System.Collections.Generic;

namespace SPAInternal
{
    public enum InternalReportType
    {
        Simple,
        Matrix,
        Comparison
    }

    /// <summary>
    /// Maps the ReportTypeId of a report output to the kind of report the renderers produce.
    /// </summary>
    public class ReportTypeIds
    {
        public static Dictionary<int, InternalReportType> ReportType = new Dictionary<int, InternalReportType>
        {
            { 1, InternalReportType.Simple },
            { 2, InternalReportType.Matrix },
            { 3, InternalReportType.Comparison }
        };
    }
}
