// Stands in for Visual Studio's shell: VSConstants and ErrorHandler of Microsoft.VisualStudio (host library, not served).
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio
{
    /// <summary>
    /// Result codes, item ids, view ids and command ids the package and its host exchange.
    /// Values are the documented ones where documentation gives them; ViewCode, the VSStd2K ids and
    /// the component selector tab ids are this stand-in's own and only need to agree with the host.
    /// </summary>
    public static class VSConstants
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int OLE_E_PROMPTSAVECANCELLED = unchecked((int)0x8004000C);
        public const int DV_E_FORMATETC = unchecked((int)0x80040064);
        public const int DISP_E_MEMBERNOTFOUND = unchecked((int)0x80020003);
        public const int VS_E_INCOMPATIBLEDOCDATA = unchecked((int)0x80041FEA);
        public const int VS_E_UNSUPPORTEDFORMAT = unchecked((int)0x80041FEB);

        public const int TRUE = 1;

        public const uint VSITEMID_NIL = 0xFFFFFFFF;
        public const uint VSITEMID_ROOT = 0xFFFFFFFE;
        public const uint VSITEMID_SELECTION = 0xFFFFFFFD;

        public const uint CEF_OPENFILE = (uint)__VSCREATEEDITORFLAGS.CEF_OPENFILE;
        public const uint CEF_SILENT = (uint)__VSCREATEEDITORFLAGS.CEF_SILENT;

        public static readonly Guid LOGVIEWID_Primary = Guid.Empty;

        public static readonly Guid GUID_COMPlusPage = new Guid("9a341d96-5a64-11d3-bff9-00c04f990235");
        public static readonly Guid GUID_SolutionPage = new Guid("9a341d97-5a64-11d3-bff9-00c04f990235");
        public static readonly Guid GUID_BrowseFilePage = new Guid("2483f435-673d-4fa3-8add-b51442f65349");

        public static class LOGVIEWID
        {
            public const string Code_string = "{7651A701-06E5-11D1-8EBD-00A0C90F26EA}";
        }

        [Guid("5EFC7975-14BC-11CF-9B2B-00AA00573819")]
        public enum VSStd97CmdID
        {
            Rename = 150,
            OpenWith = 199,
            AddNewItem = 220,
            SaveSolution = 224,
            NewFolder = 245,
            Open = 261,
            ViewForm = 332,
            ViewCode = 333,
            BuildCtx = 892,
            RebuildCtx = 893,
        }

        [Guid("1496A755-94DE-11D0-8C3F-00C04FC2AAE2")]
        public enum VSStd2KCmdID
        {
            INCREMENTALSEARCH = 1001,
            INCLUDEINPROJECT = 1002,
        }

        [Guid("60481700-078b-11d1-aaf8-00a0c9055a90")]
        public enum VsUIHierarchyWindowCmdIds
        {
            UIHWCMDID_DoubleClick = 2,
            UIHWCMDID_EnterKey = 3,
            UIHWCMDID_StartLabelEdit = 4,
        }
    }

    /// <summary>
    /// HRESULT checks.
    /// </summary>
    public static class ErrorHandler
    {
        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        // Throws the exception that belongs to a failed HRESULT and returns a success code as is.
        public static int ThrowOnFailure(int hr)
        {
            if (Failed(hr))
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            return hr;
        }
    }
}
