// Stand-in for mshtml, the DOM of the Internet Explorer engine that the WPF WebBrowser hands over
// as its Document. Only the declarations that HTMLUserControl uses: the browser that would supply
// the document is a host program and does not run here.
using System.Collections;

namespace mshtml
{
    public interface IHTMLDOMNode
    {
        IHTMLDOMNode appendChild(IHTMLDOMNode newChild);
    }

    public interface IHTMLElement
    {
        string innerHTML { get; set; }
        string innerText { get; set; }
        IHTMLElement parentElement { get; }
    }

    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface HTMLDocument
    {
        IHTMLElement body { get; }
        IHTMLElement documentElement { get; }
        IHTMLElement createElement(string eTag);
    }

    public interface HTMLBody : IHTMLElement
    {
        IHTMLElementCollection getElementsByTagName(string v);
    }

    public interface HTMLTable : IHTMLElement, IHTMLDOMNode
    {
    }

    public interface HTMLTableRow : IHTMLElement, IHTMLDOMNode
    {
        IHTMLElementCollection cells { get; }
        IHTMLElementCollection getElementsByTagName(string v);
    }

    public interface HTMLTableCell : IHTMLElement, IHTMLDOMNode
    {
    }

    public interface HTMLTableRowClass : HTMLTableRow
    {
    }

    public interface HTMLTableCellClass : HTMLTableCell
    {
    }

    public interface HTMLTableSectionClass : IHTMLElement, IHTMLDOMNode
    {
    }
}
