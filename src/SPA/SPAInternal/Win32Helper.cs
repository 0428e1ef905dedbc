using System;

namespace SPAInternal
{
    public class Win32Helper
    {
        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string GetSPALocation()
        {
            return AppContext.BaseDirectory;
        }
    }
}
