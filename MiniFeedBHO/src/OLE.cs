/*
 * Managed COM declarations used to host the class in the browser. IObjectWithSite lets the browser
 * pass in and query back its site object, and MiniFeed implements it. IOleCommandTarget and the
 * OLECMD types describe command status queries and execution.
 */
using System;
using System.Runtime.InteropServices;

namespace MiniFeedBHO
{
    /// <summary>
    /// Its Guid and the IUnknown-based layout must match the COM definition for the browser to find
    /// these methods.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    public interface IObjectWithSite
    {
        void SetSite([In, MarshalAs(UnmanagedType.IUnknown)]
		 object pUnkSite);
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetSite([In] ref Guid riid);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("B722BCCB-4E68-101B-A2BC-00AA00404770")]
    public interface IOleCommandTarget
    {
        void QueryStatus([In, MarshalAs(UnmanagedType.LPStruct)] Guid pguidCmdGroup, [In] uint cCmds, [In, Out] ref OLECMD prgCmds, [In, Out] IntPtr pCmdText);
        void Exec([In, MarshalAs(UnmanagedType.LPStruct)] Guid pguidCmdGroup, [In] uint nCmdID, [In] OLECMDEXECOPT nCmdexecopt, [In] IntPtr pvaIn, [In, Out] IntPtr pvaOut);
    }

    public enum OLECMDEXECOPT : uint
    {
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3
    }

    public enum OLECMDF : uint
    {
        OLECMDF_SUPPORTED = 1,
        OLECMDF_ENABLED = 2,
        OLECMDF_LATCHED = 4,
        OLECMDF_NINCHED = 8
    }
    public enum OLECMDTEXTF : uint
    {
        OLECMDTEXTF_NONE = 0,
        OLECMDTEXTF_NAME = 1,
        OLECMDTEXTF_STATUS = 2
    }

    /// <summary>
    /// Each entry pairs a command id with OLECMDF flags that QueryStatus fills in.
    /// </summary>
    public struct OLECMD
    {
        public uint cmdID;
        public OLECMDF cmdf;
    }

    public struct OLECMDTEXT
    {
        public OLECMDTEXTF cmdtextf;
        public uint cwActual;
        public uint cwBuf;
        public char[] rgwz;
    }

}
