/*
 * Base class for option pages that push their values into global state right after the dialog page
 * has persisted them.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Design;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    [ComVisible(true)]
    [CLSCompliant(false)]
    public abstract class AbstractStudioOptionPage : DialogPage
    {
        public override void SaveSettingsToStorage()
        {
            // The base save runs first, so overrides of AssignToGlobalContext see the values that
            // were just stored.
            base.SaveSettingsToStorage();
            AssignToGlobalContext();
        }

        /// <summary>
        /// 此方法应当在保存设置到Storage后调用
        /// </summary>
        public virtual void AssignToGlobalContext()
        {
        }
    }
}
