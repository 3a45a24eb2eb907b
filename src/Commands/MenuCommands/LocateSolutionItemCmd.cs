/*
 * Selects the active document's node in Solution Explorer. CommandExecute gets the solution as an
 * IVsHierarchy and starts EnumHierarchyItems at its root. That method walks the tree depth first
 * and steps into nested project hierarchies. It pushes each node's name onto a shared pathStack
 * before calling ProcessNode and pops it after the node's children. ProcessNode compares each
 * node's canonical name with the active document's path. On a match it sets cancel, which stops
 * the rest of the walk, and selects and expands every ancestor in Solution Explorer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using EnvDTE;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using VALRELIO.Studio.Common.Utils;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    internal class LocateSolutionItemCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidLocateSolutionItem;
        }

        protected override void CommandExecute()
        {
            Document activateDoc = DTE2.ActiveDocument;
            // Without an active document there is nothing to locate, so the solution is never
            // walked.
            if (activateDoc == null) return;
            if (DTE2.Solution != null && DTE2.Solution.IsOpen)
            {
                // The solution service is also cast to IVsHierarchy so the walk can start at
                // VSITEMID_ROOT.
                IVsSolution solution = (IVsSolution)ServiceProvider.GetService(typeof(SVsSolution));
                if (solution != null)
                {
                    IVsHierarchy hierarchy = solution as IVsHierarchy;
                    if (hierarchy != null)
                    {
                        bool cancel = false;
                        List<string> pathStack = new List<string>();
                        // Starts at recursion level 0 with hierIsSolution true and
                        // visibleNodesOnly true, so only visible children are followed;
                        // ProcessNode is passed as the callback.
                        EnumHierarchyItems(ref pathStack, hierarchy, VSConstants.VSITEMID_ROOT, 0, true, true, ref cancel, ProcessNode);
                    }
                }
            }
        }

        protected override bool CommandVisible()
        {
            return Package.IDEOptions.ShowLocateCommand;
        }

        /// <summary>
        /// Called once per visited node, with pathStack already ending in that node's own name.
        /// </summary>
        private void ProcessNode(List<string> pathStack, IVsHierarchy hierarchy, uint itemid, ref bool cancel)
        {
            string filePath;
            hierarchy.GetCanonicalName(itemid, out filePath);
            // The third argument makes the comparison case-insensitive, so "C:\A\x.cs" matches
            // "c:\a\X.CS".
            if (string.Compare(DTE2.ActiveDocument.FullName, filePath, true) == 0)
            {
                // Once cancel is set, every later EnumHierarchyItems call returns at its first
                // check, so the walk stops after the first match.
                cancel = true;
                UIHierarchy uiHierarchy = DTE2.ToolWindows.SolutionExplorer;
                StringBuilder path = new StringBuilder();
                // Selects each growing prefix of the path: for ["Sol","Proj","Dir","F.cs"] it
                // selects "Sol", then "Sol\Proj", then "Sol\Proj\Dir", then "Sol\Proj\Dir\F.cs",
                // so the document ends up selected.
                for (int i = 0; i < pathStack.Count; i++)
                {
                    if (i > 0) path.Append('\\');
                    path.Append(pathStack[i]);
                    try
                    {
                        UIHierarchyItem uiHierarchyItem = uiHierarchy.GetItem(path.ToString());
                        uiHierarchyItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                        // The default action runs only on ancestors that are still collapsed,
                        // never on the last entry, and never on a path ending in ".cs", such as a
                        // code file with nested items.
                        if (i < pathStack.Count - 1 && 
                            !uiHierarchyItem.UIHierarchyItems.Expanded &&
                            !path.ToString().EndsWith(".cs"))
                        {
                            uiHierarchy.DoDefaultAction();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Item-id properties come back boxed in various integer types; each is cast to uint, so a
        /// negative int wraps, e.g. -1 becomes 4294967295. In the default unchecked context a long
        /// keeps only its low 32 bits. Null or any other type gives VSITEMID_NIL, which ends the
        /// sibling loop.
        /// </summary>
        private uint GetItemId(object pvar)
        {
            if (pvar == null)
            {
                return VSConstants.VSITEMID_NIL;
            }
            if (pvar is int)
            {
                return (uint)((int)pvar);
            }
            if (pvar is uint)
            {
                return (uint)pvar;
            }
            if (pvar is short)
            {
                return (uint)((short)pvar);
            }
            if (pvar is ushort)
            {
                return (ushort)pvar;
            }
            if (pvar is long)
            {
                return (uint)((long)pvar);
            }
            return VSConstants.VSITEMID_NIL;
        }

        /// <summary>
        /// Visits itemid and its subtree. When the item is a nested project, it restarts in that
        /// project's own hierarchy at the item id returned by GetNestedHierarchy. pathStack must
        /// leave each call as it entered, so each push is paired with the pop at the end.
        /// </summary>
        private void EnumHierarchyItems(ref List<string> pathStack, IVsHierarchy hierarchy, uint itemid, int recursionLevel, bool hierIsSolution, bool visibleNodesOnly, ref bool cancel, ProcessHierarchyNode processNodeFunc)
        {
            if (cancel)
            {
                return;
            }
            Guid hierarchyGuid = typeof(IVsHierarchy).GUID;
            IntPtr propertyObject;
            uint nestedItemId;
            int hr = hierarchy.GetNestedHierarchy(itemid, ref hierarchyGuid, out propertyObject, out nestedItemId);
            // A nested hierarchy means this item is a project root owned by another hierarchy, so
            // it is processed there and not here.
            if ((hr == VSConstants.S_OK) && (IntPtr.Zero != propertyObject))
            {
                IVsHierarchy nestedHierarchy = Marshal.GetObjectForIUnknown(propertyObject) as IVsHierarchy;
                // The runtime wrapper holds its own reference, so the raw pointer from
                // GetNestedHierarchy is released here.
                Marshal.Release(propertyObject);
                if (nestedHierarchy != null)
                {
                    // Passes the same recursion level and hierIsSolution false, because the nested
                    // root pushes its own name and must not use the solution's top-level rule.
                    this.EnumHierarchyItems(ref pathStack, nestedHierarchy, nestedItemId, recursionLevel, false, visibleNodesOnly, ref cancel, processNodeFunc);
                    return;
                }
            }
            else
            {
                object propVal;
                // The node's display name becomes its segment in the Solution Explorer path built
                // by ProcessNode.
                hierarchy.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_Name, out propVal);
                pathStack.Add((string)propVal);
                processNodeFunc(pathStack,
                   hierarchy,
                   itemid,
                   ref cancel);
                // After the increment, the solution root's direct children are level 1, which is
                // the level the visible-child rule below checks for.
                recursionLevel++;
                hr = hierarchy.GetProperty(itemid, (visibleNodesOnly ||
                    (hierIsSolution && (recursionLevel == 1)) ? (int)__VSHPROPID.VSHPROPID_FirstVisibleChild : (int)__VSHPROPID.VSHPROPID_FirstChild), out propVal);
                if (hr == VSConstants.S_OK)
                {
                    uint childId = this.GetItemId(propVal);
                    while (childId != VSConstants.VSITEMID_NIL)
                    {
                        this.EnumHierarchyItems(ref pathStack, hierarchy, childId, recursionLevel, false, visibleNodesOnly, ref cancel, processNodeFunc);
                        hr = hierarchy.GetProperty(childId, (visibleNodesOnly ||
                            (hierIsSolution && (recursionLevel == 1)) ? (int)__VSHPROPID.VSHPROPID_NextVisibleSibling : (int)__VSHPROPID.VSHPROPID_NextSibling), out propVal);
                        if (hr == VSConstants.S_OK)
                        {
                            childId = this.GetItemId(propVal);
                        }
                        else
                        {
                            // ThrowOnFailure throws only for failure codes; a success code other
                            // than S_OK, such as S_FALSE, just ends the sibling loop.
                            ErrorHandler.ThrowOnFailure(hr);
                            break;
                        }
                    }
                }

                // Pops this node's name so its siblings see the correct parent path.
                pathStack.RemoveAt(pathStack.Count - 1);
            }
        }

        protected override void CommandInitialize()
        {
        
        }

        private void _windowEvents_WindowActivated(Window GotFocus, Window LostFocus)
        {
        }

        /// <summary>
        /// The callback takes cancel by ref so it can stop the whole walk.
        /// </summary>
        public delegate void ProcessHierarchyNode(List<string> pathStack, IVsHierarchy hierarchy, uint itemid, ref bool cancel);
    }
}
