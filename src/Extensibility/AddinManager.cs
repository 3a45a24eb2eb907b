/*
 * Finds add-in libraries under the folder reached from the configured assemblies path, loads each
 * one from a copy in a temporary folder, and creates every exported type marked with
 * StudioAddinAttribute that implements IStudioAddin. Load drives the whole sequence: it hooks
 * assembly resolution, loads the libraries, and then maps the collected node commands to numeric
 * command IDs. Add-ins are kept by full type name. Their commands are kept in one shared list
 * until InitAddinNodeCommands sorts them, registers them with NodeCommandCenter and records each
 * command's assigned ID for GetStudioAddinCommandID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.Extensibility.Service;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;

namespace VALRELIO.Studio.VSExtension.Designer.Extensibility
{
    public class AddinManager
    {
        /// <summary>
        /// 插件相对于工具目录路径
        /// </summary>
        const string ADDIN_RELATIVEPATH = @"..\Studio\Addins";
        const string DLL_SEARCH_PATERN = "*.dll";

        /// <summary>
        /// Set by Load; LoadAddinAssemblies searches it, so Load must run first.
        /// </summary>
        string _addinsPath;

        /// <summary>
        /// Set on the first LoadAssemblyFile call of this instance; while empty, the next call
        /// clears the temporary folder again.
        /// </summary>
        string tempFilePath;
        /// <summary>
        /// Commands from all add-ins in load order, re-sorted by priority in InitAddinNodeCommands.
        /// </summary>
        readonly List<IStudioNodeCommand> _allStudioAddinCommands = new List<IStudioNodeCommand>();
        /// <summary>
        /// Keyed by the add-in class's full type name; the first add-in with a given name is kept.
        /// </summary>
        readonly Dictionary<string, IStudioAddin> _allStudioAddins = new Dictionary<string, IStudioAddin>();

        /// <summary>
        /// Add-in command ID string to the numeric command ID it was registered under.
        /// </summary>
        Dictionary<string, uint> _studioAddinCommandMaps = new Dictionary<string, uint>();

        /// <summary>
        /// Command IDs in this list keep their own numeric value rather than taking one from the
        /// sequential range.
        /// </summary>
        List<string> _gnrScriptCmdIDs = new List<string>() 
            { 
                768u.ToString(),
                784u.ToString(),
                800u.ToString(),
                816u.ToString(),
                832u.ToString(),
            };

        public void Load()
        {
            try
            {
                // With no assemblies path, the add-in folder cannot be found, so loading is
                // skipped without a warning.
                if (string.IsNullOrWhiteSpace(DesignerPackage.Instance.StudioEnviroment.StudioConfig.AssembliesPath))
                {
                    return;
                }

                _addinsPath = Path.Combine(DesignerPackage.Instance.StudioEnviroment.StudioConfig.AssembliesPath, ADDIN_RELATIVEPATH);

                if (!Directory.Exists(_addinsPath))
                {
                    return;
                }

                // Add-in libraries may reference assemblies that are not beside them; the handler
                // looks for those in the package folder and the assemblies path while they load.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                LoadAddinAssemblies();

                // The command mapping is only needed when at least one add-in was created; with
                // none, no command is registered.
                if (_allStudioAddins.Count > 0)
                {
                    InitAddinNodeCommands();
                }
            }
            catch (Exception ex)
            {
                // Any failure here is shown as a warning instead of being thrown to the caller.
                VALRELIO.Studio.Common.Utils.UIUtils.ShowWarn("Studio外接插件加载失败。详细信息：\r\n" + ex.ToString());
            }
        }

        public IStudioAddin GetStudioAddin(string addinName)
        {
            // addinName must be the add-in class's full type name; an unknown name gives null.
            if (_allStudioAddins.ContainsKey(addinName))
            {
                return _allStudioAddins[addinName];
            }

            return null;
        }
        void LoadAddinAssemblies()
        {
            //遍历当前插件目录下dll
            string[] names = Directory.GetFiles(_addinsPath, DLL_SEARCH_PATERN, SearchOption.AllDirectories);

            //循环装载引用
            foreach (string name in names)
            {
                try
                {
                    // Each file is loaded on its own, so one failing library is reported and the
                    // rest still load.
                    LoadAddinAssembly(name);
                }
                catch (Exception ex)
                {
                    VALRELIO.Studio.Common.Utils.UIUtils.ShowWarn("Studio外接插件加载失败。详细信息：\r\n" + ex.ToString());
                }
            }
        }

        void LoadAddinAssembly(string assemblyFilePath)
        {

            Assembly assembly = null;

            try
            {
                // A file that cannot be copied or loaded is skipped silently.
                assembly = LoadAssemblyFile(assemblyFilePath);
            }
            catch (Exception)
            {
            }

            if (assembly == null)
            {
                return;
            }

            Type[] files = assembly.GetExportedTypes();
            foreach (Type f in files)
            {
                // The attribute must be declared on the type itself, because inherited attributes
                // are not searched.
                object[] ats = f.GetCustomAttributes(typeof(StudioAddinAttribute), false);
                if (ats != null && ats.Length > 0)
                {
                    // A marked type that does not implement IStudioAddin gives null here and is
                    // passed over.
                    IStudioAddin addin = assembly.CreateInstance(f.FullName) as IStudioAddin;
                    if (addin != null)
                    {
                        if (_allStudioAddins.ContainsKey(f.FullName))
                        {
                            VALRELIO.Studio.Common.Utils.UIUtils.ShowWarn(string.Format("Studio外接插件加载失败。详细信息：{0}插件已存在!", f.FullName));
                            continue;
                        }

                        _allStudioAddins.Add(f.FullName, addin);

                        //获取插件右键菜单
                        foreach (IStudioNodeCommand cmd in addin.QueryCommands())
                        {
                            // Commands that implement IStudioEnviromentAware get the package
                            // environment before they are stored.
                            if (cmd is IStudioEnviromentAware)
                            {
                                (cmd as IStudioEnviromentAware).SetStudioEnviroment(DesignerPackage.Instance.StudioEnviroment);
                            }

                            _allStudioAddinCommands.Add(cmd);
                        }

                        //加载服务提供着
                        StudioServiceManager.RegistServiceProvider(addin.GetServiceProvider());
                    }
                }
            }

            //加载服务
            DefaultServiceProvider.Instance.RegistServices(assembly);
        }

        public uint GetStudioAddinCommandID(string ID)
        {
            if (_studioAddinCommandMaps.ContainsKey(ID))
            {
                return _studioAddinCommandMaps[ID];
            }

            // Zero means the ID was never mapped, either because it is unknown or because it fell
            // beyond the sequential range.
            return 0;
        }

        void InitAddinNodeCommands()
        {
            uint validCommandID = 1025u;
            // Lower Priority values are processed first and so take the lower sequential IDs.
            // List.Sort is not stable, so commands with equal priority may end up in any order.
            _allStudioAddinCommands.Sort((IStudioNodeCommand cmd1, IStudioNodeCommand cmd2) =>
                {
                    return cmd1.Priority.CompareTo(cmd2.Priority);
                });

            foreach (IStudioNodeCommand addinCommand in _allStudioAddinCommands)
            {
                // Add-in IDs are compared with the decimal text of the package's own publish
                // command IDs; a match is registered under that existing ID.
                if (string.Compare(addinCommand.ID, PkgCmdIDList.cmdidPublish.ToString()) == 0)
                {
                    AddCommand(PkgCmdIDList.cmdidPublish, addinCommand);
                    continue;
                }
                else if (string.Compare(addinCommand.ID, PkgCmdIDList.cmdidPublishDataDict.ToString()) == 0)
                {
                    AddCommand(PkgCmdIDList.cmdidPublishDataDict, addinCommand);
                    continue;
                }
                else if (_gnrScriptCmdIDs.Contains(addinCommand.ID))
                {
                    AddCommand(Convert.ToUInt32(addinCommand.ID), addinCommand);
                    continue;
                }

                // Commands with no fixed ID take the next free ID from 1025. For example, three
                // such commands get 1025, 1026 and 1027.
                AddCommand(validCommandID, addinCommand);

                validCommandID++;
                // After 1055 is assigned, the counter reaches 1056 and the loop ends, so at most
                // 31 commands get sequential IDs. Any commands after that point are not
                // registered, including those that would have kept a fixed ID.
                if (validCommandID == 1056u)
                {
                    break;
                }
            }
        }

        void AddCommand(uint commandID, IStudioNodeCommand addinCommand)
        {
            AddinNodeCommand nodeCommand = new AddinNodeCommand()
            {
                CommandID = commandID,
                TargetCommand = addinCommand
            };

            // Every command is registered, even when another command with the same add-in ID was
            // registered earlier.
            NodeCommandCenter.AddCommand(nodeCommand);

            // Only the first mapping for an add-in ID is kept, so a later duplicate does not
            // change what GetStudioAddinCommandID returns.
            if (!_studioAddinCommandMaps.ContainsKey(addinCommand.ID))
            {
                _studioAddinCommandMaps.Add(addinCommand.ID, commandID);
            }
        }

        Assembly LoadAssemblyModule(string moduleName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(DesignerPackage.Instance.StudioEnviroment.StudioConfig.AssembliesPath))
                {
                    return null;
                }
                string[] paths = new string[] { DesignerPackage.Instance.PackageFolder, DesignerPackage.Instance.StudioEnviroment.StudioConfig.AssembliesPath };
                string fileName = moduleName.Substring(0, moduleName.IndexOf(",")) + ".dll";
                // The package folder is tried before the assemblies path.
                foreach (string path in paths)
                {
                    string fileFullName = Path.Combine(path, fileName);
                    Assembly assembly = LoadAssemblyFile(fileFullName);
                    if (assembly != null)
                    {
                        return assembly;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// 装载程序集
        /// 装载前先拷贝至临时文件夹
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Assembly LoadAssemblyFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                // On the first call, top-level files left in the temporary folder are deleted. A
                // file that cannot be deleted stays there.
                if (string.IsNullOrEmpty(tempFilePath))
                {
                    tempFilePath = Path.Combine(Path.GetTempPath(), "VALRELIOStudio");
                    if (Directory.Exists(tempFilePath))
                    {
                        string[] tempFiles = Directory.GetFiles(tempFilePath);
                        foreach (string tempFile in tempFiles)
                        {
                            try
                            {
                                File.Delete(tempFile);
                            }
                            catch { }
                        }
                    }
                }

                if (!Directory.Exists(tempFilePath))
                {
                    Directory.CreateDirectory(tempFilePath);
                }

                // The temporary folder is flat, so libraries with the same file name from
                // different subfolders overwrite each other's copy.
                string tempFileFullName = Path.Combine(tempFilePath, Path.GetFileName(fileName));
                try
                {
                    // If the copy fails but an earlier copy with this name exists, that earlier
                    // copy is loaded.
                    File.Copy(fileName, tempFileFullName, true);
                }
                catch { }
                if (File.Exists(tempFileFullName))
                {
                    return Assembly.LoadFrom(tempFileFullName);
                }
            }

            return null;
        }

        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // A null result leaves the assembly unresolved, and the runtime then reports the
            // failure.
            return LoadAssemblyModule(args.Name);
        }
    }
}
