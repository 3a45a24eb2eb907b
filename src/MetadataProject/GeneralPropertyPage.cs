/*
 * Backs the General page of the metadata project's settings. BindProperties copies project
 * properties into private fields, the public properties carrying display attributes validate edits
 * and set IsDirty, and ApplyChanges writes the fields back as project properties. Boolean settings
 * are stored as strings and each gets its own default when missing. Changing the root namespace
 * works differently. After confirmation and a refactor preview, it renames every matching metadata
 * object, saves them, refreshes metadata file nodes and updates the project's package info.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using VALRELIO.Studio.Metadata.References;
using VALRELIO.Studio.Metadata;
using VALRELIO.Studio.Metadata.References.Command;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Controls.Refactoring;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// Exposed to COM under a fixed Guid so the page can be created through COM.
    /// </summary>
    [Guid("6D421672-D28E-41B6-84D7-A750D315C6DB")]
    [ComVisible(true)]
    public class GeneralPropertyPage : SettingsPage
    {
        /// <summary>
        /// Cached setting values, filled by BindProperties and written back by ApplyChanges. Most
        /// setters only change these fields and IsDirty; only the root namespace setter also
        /// touches metadata and the project.
        /// </summary>
        private string _rootNamespace;
        private string _outputPath;
        private string _prefixCode;
        private bool _generateConsoleTest;
        private bool _generateWebSite;
        private bool _showGeneratePrompt;
        private bool _generateOnSave;
        private bool _synTableOnEntitySave;
        private bool _seperateHtmlAndJs;
        private string _assimblyVersion;


        public GeneralPropertyPage()
            : base()
        {
            // The page caption comes from resources rather than a literal.
            this.Name = Resources.GeneralCaption;
        }

        public override string GetClassName()
        {
            // Uses the runtime type, so a subclass reports its own full name.
            return this.GetType().FullName;
        }

        protected override void BindProperties()
        {
            // Without a project there is nothing to read, so the fields keep whatever values they
            // had.
            if (ProjectMgr == null)
                return;

            // String settings are copied as stored, possibly null or empty; the AssimblyVersion
            // getter treats empty as "read the version from the project file".
            _assimblyVersion = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.AssemblyVersion.ToString());

            _rootNamespace = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.RootNamespace.ToString());
            _outputPath = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.OutputPath.ToString());
            _prefixCode = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.PrefixCode.ToString());

            // Each boolean parses with Convert.ToBoolean, which accepts "True"/"False" in any case
            // and throws on other text. An empty value falls back to that setting's own default:
            // false here and for GenerateOnSave, true for the other four.
            string boolValue = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.GenerateConsoleTest.ToString());
            _generateConsoleTest = string.IsNullOrEmpty(boolValue) ? false : Convert.ToBoolean(boolValue);

            boolValue = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.GenerateWebSite.ToString());
            _generateWebSite = string.IsNullOrEmpty(boolValue) ? true : Convert.ToBoolean(boolValue);

            boolValue = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.ShowGeneratePrompt.ToString());
            _showGeneratePrompt = string.IsNullOrEmpty(boolValue) ? true : Convert.ToBoolean(boolValue);

            boolValue = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.GenerateOnSave.ToString());
            _generateOnSave = string.IsNullOrEmpty(boolValue) ? false : Convert.ToBoolean(boolValue);

            boolValue = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.SeperatePageAndJs.ToString());
            _seperateHtmlAndJs = string.IsNullOrEmpty(boolValue) ? true : Convert.ToBoolean(boolValue);

            boolValue = ProjectMgr.GetProjectProperty(GeneralPropertyPageTag.SynTableOnEntitySave.ToString());
            _synTableOnEntitySave = string.IsNullOrEmpty(boolValue) ? true : Convert.ToBoolean(boolValue);
        }

        protected override int ApplyChanges()
        {
            // Nothing is written and IsDirty stays set when there is no project.
            if (ProjectMgr == null)
                return VSConstants.E_INVALIDARG;

            // Booleans are saved through bool.ToString, giving "True" or "False", which
            // BindProperties parses back unchanged.
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.RootNamespace.ToString(), _rootNamespace);
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.OutputPath.ToString(), _outputPath);
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.PrefixCode.ToString(), _prefixCode);
            //bools
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.GenerateConsoleTest.ToString(), _generateConsoleTest.ToString());
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.GenerateWebSite.ToString(), _generateWebSite.ToString());
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.ShowGeneratePrompt.ToString(), _showGeneratePrompt.ToString());
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.GenerateOnSave.ToString(), _generateOnSave.ToString());
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.SeperatePageAndJs.ToString(), _seperateHtmlAndJs.ToString());
            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.SynTableOnEntitySave.ToString(), _synTableOnEntitySave.ToString());

            ProjectMgr.SetProjectProperty(GeneralPropertyPageTag.AssemblyVersion.ToString(), _assimblyVersion);

            // Cleared only after every property has been written.
            this.IsDirty = false;
            return VSConstants.S_OK;
        }

        [SRDescription("RootNamespaceDescription")]
        [SRDisplayName("RootNamespace")]
        [SRCategory("Application")]
        public string RootNameSpace
        {
            get
            {
                return _rootNamespace;
            }
            // Invalid input shows an error and returns, leaving the old namespace in place. A
            // changed, valid value refactors all metadata under the old namespace before the field
            // is updated.
            set
            {
                // Assigning the current value does nothing, so no confirmation or refactor runs.
                if (_rootNamespace != value)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        UIUtils.ShowError("默认命名空间不能为空");
                        return;
                    }
                    // Rejects a leading or trailing dot, e.g. ".Sales" or "Sales.".
                    if (value != value.Trim('.'))
                    {
                        UIUtils.ShowError("默认命名空间不能以\".\"开始或者结束");
                        return;
                    }
                    // Declining the prompt leaves everything unchanged.
                    if (!UIUtils.ConfirmYesNo("您正在更改默认命名空间，这会更改工程内所有元数据的命名空间，确定要继续吗？"))
                    {
                        return;
                    }
                    string newRootNamespace = value;
                    string orgRootNamespace = _rootNamespace;
                    newRootNamespace = newRootNamespace.Trim('.');
                    IMetadataDesigntimeEngine engine = ProjectMgr.GetStudioContext().Engine;
                    // Every metadata full name under the project's metadata path is a candidate
                    // for renaming.
                    String[] metadataKeys = engine.GetFullNames(ProjectMgr.GetStudioContext().MetadataPath);
                    List<MetadataDescription> descs = new List<MetadataDescription>();
                    foreach (string metadataKey in metadataKeys)
                    {
                        // With old namespace "A.B", keys "A.B" and "A.B.X.Order" are kept while
                        // "A.BC.Order" is skipped. An empty old namespace keeps every key.
                        if (!string.IsNullOrEmpty(orgRootNamespace) && metadataKey != orgRootNamespace && !metadataKey.StartsWith(orgRootNamespace + "."))
                            continue;

                        IRootMetadataObject rootObject = engine.TryGetObject(metadataKey);
                        if (rootObject == null)
                            continue;

                        // Replaces the old prefix. Old "A.B", key "A.B.Orders.Order", new "X": the
                        // remainder ".Orders.Order" is trimmed to "Orders.Order", giving
                        // "X.Orders.Order".
                        string newNameSpace = string.IsNullOrEmpty(newRootNamespace) ? metadataKey.Substring(orgRootNamespace.Length) : (newRootNamespace + "." + metadataKey.Substring(orgRootNamespace.Length).Trim('.'));
                        // Describes a change of the "/FullName" property from the old key to the
                        // new full name, which the refactor command uses to update references.
                        MetadataDescription desc = new MetadataDescription(metadataKey, rootObject.ObjectType, "/FullName", metadataKey, newNameSpace);
                        descs.Add(desc);
                    }
                    IRefactorCommand doc = new DefaultRefactorCommand(engine.RefManager, descs.ToArray());
                    // The user sees the preview first; a false result cancels before any metadata
                    // is changed.
                    if (!RefactorExuteHandler.Handler(doc.ChangePreview, orgRootNamespace, newRootNamespace))
                    {
                        return;
                    }

                    // If the refactor fails, no object is renamed and the field keeps the old
                    // value.
                    if (!doc.Excute())
                        return;

                    // Second pass over the same descriptions, applying the rename to the loaded
                    // objects after references were refactored.
                    List<IRootMetadataObject> List = new List<IRootMetadataObject>();
                    foreach (MetadataDescription desc in descs)
                    {
                        IRootMetadataObject rootObject = engine.TryGetObject(desc.MetadataFullName);
                        if (rootObject == null)
                            continue;
                        string strNewValue = desc.NewValue.ToString();
                        // Drops the last segment of the new full name: "X.Orders.Order" becomes
                        // namespace "X.Orders".
                        rootObject.Namespace = strNewValue.Remove(strNewValue.LastIndexOf('.')).Trim('.');
                        // The entry under the old full name is removed so the renamed object is
                        // not left under its previous key.
                        engine.RemoveObject(desc.OldValue.ToString());

                        List.Add(rootObject);
                    }
                    // The field changes only after the refactor succeeded; Apply then persists it
                    // together with the other settings.
                    _rootNamespace = value;
                    this.IsDirty = true;
                    this.Apply();

                    foreach (IRootMetadataObject obj in List)
                    {
                        // Package-info objects are refactored through MaintainPackagesInfoCmd
                        // instead of a plain save.
                        if (obj is VALRELIO.Runtime.Metadata.Model.Packages.IPackagesInfo)
                        {
                            new VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands.MaintainPackagesInfoCmd().RefactorPackagesInfo(obj as VALRELIO.Runtime.Metadata.Model.Packages.IPackagesInfo, (MetadataProjectNode)ProjectMgr);
                        }
                        else
                        {
                            engine.SaveObject(obj);
                        }
                    }

                    //update file root namespace
                    HierarchyNodeExtension.EnumChildNode(ProjectMgr, childNode =>
                    {
                        // File nodes recompute their metadata full name from the new namespace and
                        // are saved and closed.
                        if (childNode is MetadataFileNode)
                        {
                            MetadataFileNode targetNode = childNode as MetadataFileNode;
                            targetNode.ResetMetadataFullName();
                            targetNode.SaveAndClose();
                        }  
                    });

                    //update package info for project
                    ProjectNode project = ProjectMgr as ProjectNode;
                    // Saves the project file and, if the project's package info exists as
                    // PackagesInfo, adds the root namespace to it and saves it.
                    if (project != null && (project is MetadataProjectNode))
                    {
                        (project as MetadataProjectNode).SaveProjectFileOnly();
                        string fileName = VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands.MaintainPackagesInfoCmd.GetPackageFullName(project);
                        VALRELIO.Runtime.Metadata.Model.IRootMetadataObject rootObject = engine.TryGetObject(fileName);
                        if (rootObject != null && rootObject is VALRELIO.Runtime.Metadata.Model.Packages.PackagesInfo)
                        {
                            VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands.MaintainPackagesInfoCmd.AddRootNamespace(rootObject as VALRELIO.Runtime.Metadata.Model.Packages.IPackagesInfo, project as MetadataProjectNode);
                            engine.SaveObject(rootObject);
                        }
                    }
                }
            }
        }

        [SRCategory("Application")]
        [SRDisplayName("OutputPath")]
        [SRDescription("OutputPathDescription")]
        public string OutputPath
        {
            get
            {
                return _outputPath;
            }
            set
            {
                // Accepted without validation.
                _outputPath = value;
                this.IsDirty = true;
            }
        }

        [AutomationBrowsable(false)]
        [SRDisplayName("ProjectFile")]
        [SRDescription("ProjectFileDescription")]
        [SRCategory("Project")]
        public string ProjectFile
        {
            // File name only, without its directory.
            get { return System.IO.Path.GetFileName(this.ProjectMgr.ProjectFile); }
        }

        [SRDisplayName("ProjectFolder")]
        [SRCategory("Project")]
        [SRDescription("ProjectFolderDescription")]
        [AutomationBrowsable(false)]
        public string ProjectFolder
        {
            // Path.GetDirectoryName drops the last segment of ProjectFolder.
            get { return System.IO.Path.GetDirectoryName(this.ProjectMgr.ProjectFolder); }
        }

        [SRCategory("Project")]
        [SRDescription("OutputFileDescription")]
        [SRDisplayName("OutputFile")]
        [AutomationBrowsable(false)]
        public string OutputFile
        {
            // Derived from the project file name, e.g. "Demo.proj" gives "Demo.dll".
            get { return System.IO.Path.GetFileNameWithoutExtension(this.ProjectFile) + ".dll"; }
        }

        [SRCategory("Project")]
        [SRDisplayName("PrefixCode")]
        [SRDescription("PrefixCodeDescription")]
        public string PrefixCode
        {
            get { return _prefixCode; }
            set
            {
                // Empty is accepted. One to six characters must be ASCII capitals only, so "ABC"
                // passes and "Ab1" is rejected. Seven or more are rejected outright. On rejection
                // the old prefix stays.
                if ((value.Length > 0) && (value.Length < 7))
                {
                    string pattern = "^[A-Z]*$";
                    Regex regex = new Regex(pattern);
                    if (!regex.IsMatch(value))
                    {
                        string errorMsg = "工程前缀：\n\r\"工程前缀\"格式必须为大写英文字母.";
                        UIUtils.ShowError(errorMsg);
                        return;
                    }
                }
                else if (value.Length > 6)
                {
                    string errorMsg = "工程前缀：\n\r\"工程前缀\"的长度必须小于6.";
                    UIUtils.ShowError(errorMsg);
                    return;
                }

                _prefixCode = value;
                this.IsDirty = true;
            }
        }

        [DisplayName("生成Biz项目")]
        [Category("代码生成")]
        [Description("代码生成时，检查解决方案内元数据平级目录下有没有Biz项目，如果没有则生成")]
        public bool GenerateBizProject
        {
            // Always true and read-only; it is neither read nor stored as a project property.
            get { return true; }
        }

        [DisplayName("生成Console测试项目")]
        [Category("代码生成")]
        [Description("代码生成时，检查解决方案内元数据平级目录下有没有Console测试项目，如果没有则生成")]
        public bool GenerateConsoleTest
        {
            get { return _generateConsoleTest; }
            // This and the following boolean setters only store the value and mark the page dirty;
            // nothing is saved until ApplyChanges.
            set
            {
                _generateConsoleTest = value;
                this.IsDirty = true;
            }
        }

        [DisplayName("生成WebSite项目")]
        [Category("代码生成")]
        [Description("代码生成时，检查解决方案内元数据平级目录下有没有WebSite项目，如果没有则生成")]
        public bool GenerateWebSite
        {
            get { return _generateWebSite; }
            set
            {
                _generateWebSite = value;
                this.IsDirty = true;
            }
        }
        [DisplayName("生成前显示提示窗体")]
        [Category("代码生成")]
        [Description("代码生成前显示提示窗体，选择生成哪些项目")]
        public bool ShowGeneratePrompt
        {
            get { return _showGeneratePrompt; }
            set
            {
                _showGeneratePrompt = value;
                this.IsDirty = true;
            }
        }

        [DisplayName("保存时自动生成代码")]
        [Category("代码生成")]
        [Description("保存时自动生成被保存的元数据对应的代码")]
        public bool GenerateOnSave
        {
            get { return _generateOnSave; }
            set
            {
                _generateOnSave = value;
                this.IsDirty = true;
            }
        }

        [DisplayName("实体保存时自动同步表模型")]
        [Category("其他")]
        [Description("实体保存时自动同步对应的表模型，表模型不存在时，将自动生成表模型，如果存在将同步修改表模型的内容.")]
        public bool SynTableOnEntitySave
        {
            get { return _synTableOnEntitySave; }
            set
            {
                _synTableOnEntitySave = value;
                this.IsDirty = true;
            }
        }

        [DisplayName("分离Html和Js")]
        [Category("代码生成")]
        [Description("生成页面时分离Html和Js")]
        public bool SeperatePageAndJs
        {
            get { return _seperateHtmlAndJs; }
            set
            {
                _seperateHtmlAndJs = value;
                this.IsDirty = true;
            }
        }

        [DisplayName("程序集版本")]
        [Category("程序集信息")]
        [Description("编译时生成程序集的版本号")]
        public string AssimblyVersion
        {
            get
            {
                // Falls back to the version read from the project's file when no property value
                // was bound or set.
                if (!string.IsNullOrEmpty(_assimblyVersion))
                {
                    return _assimblyVersion;
                }
                return (ProjectMgr as MetadataProjectNode).GetAssemblyVersionNumberFromFile();
            }
            set
            {
                string pattern = @"^(([0-9]+)(\.){1}){3}[0-9]+$";
                Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!regex.IsMatch(value))
                {
                    string errorMsg = "程序集版本：\n\r\"程序集版本\"版本号的格式必须为【x.x.x.x】.";
                    UIUtils.ShowError(errorMsg);
                    return;
                }
                _assimblyVersion = value;
                this.IsDirty = true;
            }
        }
    }
}
