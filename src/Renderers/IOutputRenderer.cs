using System;
using System.Collections.Generic;
using SPACommon.Objects;

namespace SPACommon
{
    public delegate void OutputRequestDelegate(object sender, EventArgs e);

    /// <summary>
    /// An output renderer (plug-in) that SPA loads and drives: it is initialized with the user's
    /// settings, renders a report output and opens the file it wrote. This contract is compiled
    /// into the renderers' assembly, not SPA's: to match a renderer's DoOutputDisplay to a member
    /// declared in another assembly the runtime must load PresentationFramework, which Linux does
    /// not have, so no renderer could be loaded there.
    /// </summary>
    public interface IOutputRenderer
    {
        event OutputRequestDelegate OutputRequest;
        string LastError { get; }
        string ImageFileName { get; }
        string SmallImageFileName { get; }
        string RendererName { get; }
        string Author { get; }
        string Company { get; }
        string Version { get; }
        bool RequiresOutput { get; }
        bool CanCopy { get; }
        bool CanPrint { get; }
        bool HasOutputDisplay { get; }
        bool HasOutputFile { get; }
        string Id { get; }
        void DoCopy();
        void DoPrint();
        bool HasCustomSettings { get; }
        bool ShowCustomSettingsForm(ref Dictionary<String, String> settings);
        bool Initialize(Dictionary<String, String> settings);
        bool RenderOutput(ReportOutput reportOutput, FinalReportOutputInformation finalReportInformation);
        System.Windows.Controls.UserControl DoOutputDisplay();
        bool DoOutputFile(string fileName);
    }
}
