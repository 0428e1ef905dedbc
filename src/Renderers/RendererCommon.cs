using System;
using System.IO;
using SPACommon.Objects;
using SPAInternal;

namespace Renderers
{
    /// <summary>
    /// Helpers that every renderer uses: output file names and the text of a report field.
    /// </summary>
    public class RendererCommon
    {
        /// <summary>
        /// Returns outputDirectory/templatename_n.ext as a full path, with the smallest n from 1 whose
        /// file does not exist. An empty outputDirectory means the template's folder, and an empty
        /// extension the template's own.
        /// </summary>
        public static string GenerateUniqueFileName(string fileName, string outputDirectory, string extension = "")
        {
            string directory = String.IsNullOrEmpty(outputDirectory) ? Path.GetDirectoryName(Path.GetFullPath(fileName)) : outputDirectory;
            if (String.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(fileName);
            }
            string name = Path.GetFileNameWithoutExtension(fileName);
            string outputFileName;
            int n = 1;
            do
            {
                outputFileName = Path.GetFullPath(Path.Combine(directory, name + "_" + n + extension));
                n++;
            }
            while (File.Exists(outputFileName));
            return outputFileName;
        }

        /// <summary>
        /// The text of a field, named in any case: name, description, gradetype, threshold1 and
        /// threshold2 of the criteria, and count (matched ids) and score (raw, one decimal) of the
        /// score under key. Any other name gives an empty string.
        /// </summary>
        public static string GetFieldText(string fieldName, InternalReportType reportType, ReportOutputItem item, string key)
        {
            switch (fieldName.ToLower())
            {
                case "name":
                    return item.Criteria.Name;
                case "description":
                    return item.Criteria.Description;
                case "gradetype":
                    return item.Criteria.GradeType;
                case "threshold1":
                    return item.Criteria.Threshold1.ToString();
                case "threshold2":
                    return item.Criteria.Threshold2.ToString();
                case "count":
                    return item.Score[key].MatchedIds.Count.ToString();
                case "score":
                    return item.Score[key].Raw.ToString("f1");
                default:
                    return "";
            }
        }
    }
}
