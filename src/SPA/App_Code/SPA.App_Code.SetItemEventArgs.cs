/*
 * Routed event argument types that carry a set item, a report item or a target output item
 * alongside the WPF routed event being raised.
 */
using SPAInternal.Objects;
using System.Windows;


namespace SPA.App_Code
{
    public class SetItemEventArgs : RoutedEventArgs
    {
        public SetItemEventArgs(RoutedEvent routedEvent, SetBase setItemBase)
           : base(routedEvent)
        {
            this.SetItemBase = setItemBase;
        }

        /// <summary>
        /// Unlike the payloads of the other two classes, this one has a public setter, so handlers
        /// can replace it.
        /// </summary>
        public SetBase SetItemBase { get; set; }
    }

    public class ReportItemEventArgs : RoutedEventArgs
    {
        public ReportItemEventArgs(RoutedEvent routedEvent, ReportItem reportItem)
           : base(routedEvent)
        {
            this.ReportItem = reportItem;
        }

        public ReportItem ReportItem { get; private set; }
    }

    public class TargetOutputItemEventArgs : RoutedEventArgs
    {
        public TargetOutputItemEventArgs(RoutedEvent routedEvent, TargetOutputItem targetOutputItem)
            : base(routedEvent)
        {
            this.TargetOutputItem = targetOutputItem;
        }

        public TargetOutputItem TargetOutputItem { get; private set; }
    }
}
