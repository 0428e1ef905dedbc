/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using SPACommon;
using SPACommon.Objects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

namespace Renderers
{
    public partial class ScorecardUserControl : System.Windows.Controls.UserControl
    {
        public ScorecardUserControl()
        {
            this.InitializeComponent();
        }
    }
}
