// Stand-in for Internet Explorer's COM interop assemblies (MSHTML and SHDocVw), which no
// package registry serves: only the members that MiniFeedBHO calls, as interfaces. Internet
// Explorer is the host that implements them; nothing here does, and the page work runs only
// inside Internet Explorer.
namespace MSHTML
{
    public interface IHTMLDocument2
    {
        IHTMLWindow2 parentWindow { get; }
    }

    public interface IHTMLDocument3
    {
        IHTMLElement getElementById(string v);
        IHTMLElementCollection getElementsByTagName(string v);
    }

    public interface IHTMLWindow2
    {
        object execScript(string code, string language);
    }

    public interface IHTMLElementCollection
    {
        int length { get; }
        object item(object name, object index);
    }

    public interface IHTMLElement
    {
        IHTMLStyle style { get; }
        /// <summary>
        /// Only getters here; in MSHTML, id, className, innerText and innerHTML can also be set.
        /// </summary>
        string innerText { get; }
        string id { get; }
        string className { get; }
        string innerHTML { get; }
        object children { get; }
    }

    public interface IHTMLStyle
    {
        string display { get; set; }
    }
}

namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_OnQuitEventHandler();

    public interface IWebBrowser2
    {
        object Document { get; }
    }

    public interface DWebBrowserEvents2_Event
    {
        event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        event DWebBrowserEvents2_OnQuitEventHandler OnQuit;
    }
}
