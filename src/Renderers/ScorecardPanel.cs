using System.Windows.Controls;

namespace Renderers
{
    /// <summary>
    /// The panel that ScorecardUserControl hosts; it lays out its children as a stack.
    /// </summary>
    public class ScorecardPanel : StackPanel
    {
    }
}
