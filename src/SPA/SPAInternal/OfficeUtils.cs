using System;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace SPAInternal
{
    /// <summary>
    /// Finds or starts the Office programs that the renderers drive.
    /// </summary>
    public class OfficeUtils
    {
        private static Excel._Application excel;

        /// <summary>
        /// The Excel started before, so a later call finds the workbooks it holds; else a new one.
        /// </summary>
        public static Excel._Application GetExcelInstance()
        {
            if (excel == null)
            {
                excel = new Excel.Application();
            }
            return excel;
        }

        public static PowerPoint._Application GetPowerPointInstance()
        {
            return new PowerPoint.Application();
        }

        public static bool IsExcelInstalled()
        {
            try
            {
                return GetExcelInstance() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsPowerPointInstalled()
        {
            try
            {
                return GetPowerPointInstance() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
