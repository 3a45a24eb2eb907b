/*
 * Public three-value enum where SameAsProjectDefine is the default value 0, followed by True as 1
 * and False as 2.
 */
using System;

using VALRELIO.Studio.VSExtension.Designer.Options;
using Microsoft.VisualStudio.Designer.Interfaces;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = System.IServiceProvider;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    public enum SeperatePageAndJsOption
    {
        SameAsProjectDefine,
        True,
        False
    }
}
