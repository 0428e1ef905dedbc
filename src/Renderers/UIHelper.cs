/*
 * Declares a public class in Renderers that has no members.
 */
using System.Windows.Controls;
using System.Windows;

namespace Renderers
{
    public class UIHelper
    {
    }
}
