/*
 * Collects tables for a node command, lets the user pick them in a dialog, validates the picks and
 * writes the generated database creation script into the GSQL tool window. The dialog list is
 * built in two passes: tables under the target node come first, flagged true, then every other
 * table the engine knows is appended, flagged false. After OK, each selected name is resolved
 * through the engine, and a single missing model aborts the whole run. Tables that fail validation
 * are dropped, and the user must confirm before the script is generated from the rest.
 */
using VALRELIO.Runtime.Metadata.CodeGen.Table;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Controls.Utils;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class GenerateSQLCmd : NodeCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidGenerateSQL;
        }

        protected override void CommandExecute()
        {
            using (GenerateGSqlDialog dlg = new GenerateGSqlDialog())
            {
                // tableItems feeds the dialog; tables records the names already taken from the
                // node so the second pass can skip them.
                List<TableItem> tableItems = new List<TableItem>();
                List<string> tables = new List<string>();
                // Only metadata file nodes of table type under the target node are taken, each as
                // a TableItem flagged true.
                TargetNode.EnumChildNode(n =>
                {
                    if (n is MetadataFileNode)
                    {
                        MetadataFileNode node = n as MetadataFileNode;
                        if (node.MetadataType == VALRELIO.Runtime.Metadata.Model.RootObjectType.Table)
                        {
                            tableItems.Add(new TableItem(node.MetadataFullName, true));
                            tables.Add(node.MetadataFullName);
                        }
                    }
                }
                    );
                // Second pass: engine table names not already taken from the node are added
                // flagged false. Example: the node holds A and the engine knows A and B, giving
                // (A,true) and (B,false).
                string[] tableFullnames =
                    StudioContext.Engine.GetFullNames(VALRELIO.Runtime.Metadata.Model.RootObjectType.Table);
                foreach (string t in tableFullnames)
                {
                    if (!tables.Contains(t))
                    {
                        tableItems.Add(new TableItem(t, false));
                    }
                }
                dlg.InitTables(tableItems.ToArray());
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    IGSqlCodeGenerator sqlGenerator = new GSqlCodeGenerator();
                    List<IDataTableInfo> tableList = new List<IDataTableInfo>();
                    // Resolution is all-or-nothing: the first selected name the engine cannot
                    // return shows an error and a status bar message, and the command ends without
                    // generating anything.
                    foreach (string t in dlg.SelectedTables)
                    {
                        IDataTableInfo table = StudioContext.Engine.TryGetObject<IDataTableInfo>(t);
                        if (table == null)
                        {
                            UIUtils.ShowError(string.Format("引擎中未找到表模型 [{0}]", t));
                            Package.ShowPromptInStatusBar(string.Format("引擎中未找到表模型 [{0}]，生成失败！", t));
                            return;
                        }
                        tableList.Add(table);
                    }
                    // With nothing selected there is nothing to generate, so the command returns
                    // without a message.
                    if (tableList.Count == 0) return;
                    bool allSuccess = true;
                    StringBuilder strBu = new StringBuilder();
                    strBu.Append("下表未通过校验,将无法生成脚本：\n");
                    // Iterates over a ToArray copy because failing tables are removed from
                    // tableList inside the loop, and removing from the list being enumerated would
                    // throw.
                    foreach (IDataTableInfo toInfo in tableList.ToArray())
                    {
                        var results = ValidateUtils.Validate(toInfo);
                        if (!results.IsValid)
                        {
                            allSuccess = false;
                            strBu.AppendFormat("{0}\n", toInfo.FullName);
                            tableList.Remove(toInfo);
                        }
                    }
                    // If any table failed: when some tables remain, a continue question is
                    // appended to the list of failed names; when none remain, the message is
                    // replaced by a plain warning and the command stops.
                    if (!allSuccess)
                    {
                        if (tableList != null && tableList.Count > 0)
                            strBu.Append("是否继续生成脚本?");
                        else
                        {
                            strBu.Clear();
                            strBu.Append("选中的表都未通过校验，生成脚本失败！");
                            UIUtils.ShowWarn(strBu.ToString());
                            return;
                        }
                        bool goOn = UIUtils.ConfirmYesNo(strBu.ToString());
                        if(!goOn)
                            return;
                    }
                    // dlg.Flag is passed straight to the generator. The script replaces the tool
                    // window's text, and ThrowOnFailure turns a failing Show result into an
                    // exception before the success prompt.
                    string sql = sqlGenerator.Generate(tableList, dlg.Flag);
                    var window = Package.GetGSQLToolWindow();
                    window.SqlText = sql;
                    IVsWindowFrame frame = (IVsWindowFrame)window.Frame;
                    ErrorHandler.ThrowOnFailure(frame.Show());
                    Package.ShowPromptInStatusBar("建库脚本生成成功.");
                }
            }
        }
    }
}
