/*
 * Holds static author and version strings shared across the Renderers namespace.
 */
using System;

namespace Renderers
{
    public class Globals
    {
        public static string Author = "Contoso Tools";
        public static string Version = "1.0";
    }
} //end namespace Renderers
