/*
 * Adds a studio node command that is shown only when the package folder path contains "10.0Exp".
 * When run, it invokes the deploy-to-folder open command and shows the returned value in a message
 * box. The private helpers build business-form metadata in code. Two of them fill a BizFormInfo
 * with referenced entities, pages and activities, then SaveFile serializes it to a file under
 * E:\Test. CreateBizTemplate builds a form template with activities and authorization items and
 * adds it to the project under the target node. CreateBizForm registers a form with the engine and
 * stores it in _bizForm, which CreateBizPage later passes to BizPageInfo, so CreateBizPage sees
 * null unless CreateBizForm ran first.
 */
using System;
using System.Windows.Forms;
using System.IO;

using VALRELIO.Studio.Common;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine.Serialization;
using VALRELIO.Runtime.GSql;
using VALRELIO.Studio.Extensibility;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizComponent;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Runtime.Metadata.Model.UI;

using VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands;



namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// Node command whose visibility depends on the package install folder. It inherits its command
    /// wiring from NodeCommandBase, which uses the id from GetCommandID, this class's status answer
    /// and CommandExecute.
    /// </summary>
    internal class TestCmd : NodeCommandBase
    {
       
        /// <summary>
        /// Ties this command to the cmdidTest entry so the base class can match menu and toolbar
        /// requests to it.
        /// </summary>
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidTest;
        }

        /// <summary>
        /// Caches the folder check across status queries. Null means the check has not been done
        /// yet; after the first QueryCommandStatus call it always holds true or false.
        /// </summary>
        private bool? _isExpInstance = null;

        /// <summary>
        /// Gives the same answer for every node type and ignores the command text pointer. The
        /// command is supported and enabled when the folder check passes, and invisible otherwise.
        /// </summary>
        public override Microsoft.VisualStudio.Project.QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // The check runs once, on the first query, because the package folder does not change
            // while the package is loaded, and status queries can arrive often.
            if (_isExpInstance == null)
            {
                // Any occurrence of the substring counts. A folder path containing "10.0Exp"
                // yields index 0 or more and sets true; any other path yields -1 and sets false.
                _isExpInstance = Package.PackageFolder.IndexOf("10.0Exp") >= 0;
            }
            // HasValue is always true at this point, because the block above fills the cache, so
            // the result rests on Value alone.
            if (_isExpInstance.HasValue && _isExpInstance.Value)
                return Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;

            // Hiding the command, instead of only disabling it, keeps it off the menu entirely
            // when the folder check fails.
            return Microsoft.VisualStudio.Project.QueryStatusResult.INVISIBLE;
        }

        /// <summary>
        /// Runs the registered deploy-to-folder open command through OpenCommandCenter and shows
        /// the text form of its ReturnValue. None of the metadata-building helpers below are
        /// involved in this path.
        /// </summary>
        protected override void CommandExecute()
        {
            var result = OpenCommandCenter.Execute(StudioOpenCmdNames.DeployToFolderCmdName);
            MessageBox.Show(result.ReturnValue.ToString());
        }

        /// <summary>
        /// Builds a single-entity business form for the material purchase contract entity in
        /// memory. It references the entity and two pages, adds the activities from
        /// BuildBizActivityInfo, then writes the result to disk through SaveFile.
        /// </summary>
        private void AddMatPurchaseContractForm()
        {
            // The form's full identity is Namespace plus Name. MasterEntityName uses the same
            // full-name form as the entity listed in RefMetadataObjects below. Alias gets a new
            // MultilingualField here so that SetValue on the next line has an instance to write
            // into.
            BizFormInfo bizFormInfo = new BizFormInfo()
            {
                Namespace = "VALRELIO.MM.Contract",
                SysVersion = "1.0.0.0",
                Name = "MatPurchaseContractForm",
                Alias = new MultilingualField(),
                Engine = StudioContext.Engine,
                MasterEntityName = "VALRELIO.MM.Contract.MatPurchaseContract",
                BizFormType = BizFormType.Single
            };
            // The alias is stored for the zh-CN culture only. Other cultures get whatever
            // MultilingualField returns for an unset value.
            bizFormInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "物资采购合同");
            // The master entity is referenced as a composite Entity object, next to the two Page
            // objects that the activities point at.
            bizFormInfo.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.MM.Contract.MatPurchaseContract",
                ObjectType = RootObjectType.Entity,
                IsComposite = true
            });
            // Page that the default ViewList activity opens.
            bizFormInfo.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.MM.Contract.MaterialContractPage",
                ObjectType = RootObjectType.Page,
                IsComposite = true
            });
            // Detail page shared by the four edit and view activities after the list.
            bizFormInfo.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.MM.Contract.MPCDetail",
                ObjectType = RootObjectType.Page,
                IsComposite = true
            });

            // Activities must be added before SaveFile, because serialization captures the form as
            // it stands at that moment.
            BuildBizActivityInfo(bizFormInfo);
            SaveFile(bizFormInfo, "MatPurchaseContractForm.metadata.bizform");
        }

        /// <summary>
        /// Appends eight activities in a fixed order. First come five ViewPage activities: the
        /// default list view, then four on the detail page that differ only by PageState and
        /// FlowNodeType. Then come three Operation activities that call entity operations. Each
        /// activity writes the same zh-CN text to both Alias and Description.
        /// </summary>
        private void BuildBizActivityInfo(BizFormInfo bizFormInfo)
        {
            // The only activity here marked as default, in VIEW state, on the list page.
            IBizActivityInfo queryListBizActivityInfo = new BizActivityInfo()
            {
                Name = "ViewList",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                IsDefaultActivity = true,
                ActivityType = BizActivityType.ViewPage,
                PageState = "VIEW",
                MetadataObjectName = "VALRELIO.MM.Contract.MaterialContractPage"
            };
            // Alias and Description use separate MultilingualField instances, so changing one
            // later does not change the other.
            queryListBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "查看列表");
            queryListBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "查看列表");
            bizFormInfo.Activities.Add(queryListBizActivityInfo);

            // Preparation step: detail page in EDIT state with no FlowNodeType, unlike the
            // approval and vote steps that follow.
            IBizActivityInfo editBizActivityInfo = new BizActivityInfo()
            {
                Name = "ContractPreparation",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.ViewPage,
                PageState = "EDIT",
                MetadataObjectName = "VALRELIO.MM.Contract.MPCDetail"
            };
            editBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "合同编制");
            editBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "合同编制");
            bizFormInfo.Activities.Add(editBizActivityInfo);

            // Same page and state as preparation. It differs only by FlowNodeType "Approval",
            // which is what tells the two activities apart besides Name.
            IBizActivityInfo approvalBizActivityInfo = new BizActivityInfo()
            {
                Name = "ContractApproval",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.ViewPage,
                PageState = "EDIT",
                MetadataObjectName = "VALRELIO.MM.Contract.MPCDetail",
                FlowNodeType = "Approval"
            };
            approvalBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "合同审批");
            approvalBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "合同审批");
            bizFormInfo.Activities.Add(approvalBizActivityInfo);

            // Vote step, again EDIT on the detail page, with FlowNodeType "Vote".
            IBizActivityInfo ballotBizActivityInfo = new BizActivityInfo()
            {
                Name = "ContractVote",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.ViewPage,
                PageState = "EDIT",
                MetadataObjectName = "VALRELIO.MM.Contract.MPCDetail",
                FlowNodeType = "Vote"
            };
            ballotBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "合同会签");
            ballotBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "合同会签");
            bizFormInfo.Activities.Add(ballotBizActivityInfo);

            // Sign-and-issue reuses the detail page in VIEW state with no flow node type, so the
            // page opens read-only.
            IBizActivityInfo issueBizActivityInfo = new BizActivityInfo()
            {
                Name = "ContractSignAndIssue",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.ViewPage,
                PageState = "VIEW",
                MetadataObjectName = "VALRELIO.MM.Contract.MPCDetail",
            };
            issueBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "合同签发");
            issueBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "合同签发");
            bizFormInfo.Activities.Add(issueBizActivityInfo);

            // Operation activities set no PageState. They name the entity and an OperationName
            // instead, and here OperationName equals the activity Name.
            IBizActivityInfo beginApproveActivity = new BizActivityInfo()
            {
                Name = "BeginApprove",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.Operation,
                MetadataObjectName = "VALRELIO.MM.Contract.MatPurchaseContract",
                OperationName = "BeginApprove"
            };
            beginApproveActivity.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "开始审批");
            beginApproveActivity.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "开始审批");
            bizFormInfo.Activities.Add(beginApproveActivity);

            // Same pattern as BeginApprove, for the ApprovePass operation on the contract entity.
            IBizActivityInfo approvePassActivity = new BizActivityInfo()
            {
                Name = "ApprovePass",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.Operation,
                MetadataObjectName = "VALRELIO.MM.Contract.MatPurchaseContract",
                OperationName = "ApprovePass"
            };
            approvePassActivity.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "审批通过");
            approvePassActivity.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "审批通过");
            bizFormInfo.Activities.Add(approvePassActivity);

            // Last of the three operation activities. Together with the two before it, it covers
            // starting an approval and its two outcomes.
            IBizActivityInfo approveNotPassActivity = new BizActivityInfo()
            {
                Name = "ApproveNotPass",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.Operation,
                MetadataObjectName = "VALRELIO.MM.Contract.MatPurchaseContract",
                OperationName = "ApproveNotPass"
            };
            approveNotPassActivity.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "审批不通过");
            approveNotPassActivity.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "审批不通过");
            bizFormInfo.Activities.Add(approveNotPassActivity);
        }

        /// <summary>
        /// Same construction as AddMatPurchaseContractForm, for the requirement plan entity under
        /// the VALRELIO.MM.Plan namespace. It writes to RequirementPlanForm.metadata.bizform
        /// through the same SaveFile helper.
        /// </summary>
        private void AddRequirementPlanForm()
        {
            BizFormInfo bizFormInfo = new BizFormInfo()
            {
                Namespace = "VALRELIO.MM.Plan",
                SysVersion = "1.0.0.0",
                Name = "RequirementPlanForm",
                Alias = new MultilingualField(),
                Engine = StudioContext.Engine,
                MasterEntityName = "VALRELIO.MM.Plan.RequirementPlan",
                BizFormType = BizFormType.Single
            };
            // zh-CN alias only, as in the contract form.
            bizFormInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "需用计划");
            // Composite reference to the master entity, matching MasterEntityName above.
            bizFormInfo.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlan",
                ObjectType = RootObjectType.Entity,
                IsComposite = true
            });
            // List page opened by the default ViewList activity.
            bizFormInfo.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlanManageList",
                ObjectType = RootObjectType.Page,
                IsComposite = true
            });
            // Detail page used by the four plan workflow page activities.
            bizFormInfo.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlanDetail",
                ObjectType = RootObjectType.Page,
                IsComposite = true
            });

            // Activities are added first, so the serialized file contains them.
            BuildRequirementPlanActivity(bizFormInfo);
            SaveFile(bizFormInfo, "RequirementPlanForm.metadata.bizform");
        }

        /// <summary>
        /// Mirrors BuildBizActivityInfo activity for activity. It uses the plan list and detail
        /// pages, plan-specific Names for the workflow page steps, and the same three operation
        /// names on the plan entity.
        /// </summary>
        private void BuildRequirementPlanActivity(BizFormInfo bizFormInfo)
        {
            // Default list view in VIEW state. As in the contract form, it is the only activity
            // here with IsDefaultActivity set.
            IBizActivityInfo queryListBizActivityInfo = new BizActivityInfo()
            {
                Name = "ViewList",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                IsDefaultActivity = true,
                ActivityType = BizActivityType.ViewPage,
                PageState = "VIEW",
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlanManageList"
            };
            queryListBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "查看列表");
            queryListBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "查看列表");
            bizFormInfo.Activities.Add(queryListBizActivityInfo);

            // Preparation: detail page in EDIT state with no flow node type.
            IBizActivityInfo editBizActivityInfo = new BizActivityInfo()
            {
                Name = "RequirementPlanPreparation",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.ViewPage,
                PageState = "EDIT",
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlanDetail"
            };
            editBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "计划编制");
            editBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "计划编制");
            bizFormInfo.Activities.Add(editBizActivityInfo);

            // Approval step, told apart from preparation by FlowNodeType "Approval".
            IBizActivityInfo approvalBizActivityInfo = new BizActivityInfo()
            {
                Name = "RequirementPlanApproval",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.ViewPage,
                PageState = "EDIT",
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlanDetail",
                FlowNodeType = "Approval"
            };
            approvalBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "计划审批");
            approvalBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "计划审批");
            bizFormInfo.Activities.Add(approvalBizActivityInfo);

            // Vote step, with FlowNodeType "Vote" on the same EDIT page.
            IBizActivityInfo ballotBizActivityInfo = new BizActivityInfo()
            {
                Name = "RequirementPlanVote",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.ViewPage,
                PageState = "EDIT",
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlanDetail",
                FlowNodeType = "Vote"
            };
            ballotBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "计划会签");
            ballotBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "计划会签");
            bizFormInfo.Activities.Add(ballotBizActivityInfo);

            // Sign-and-issue opens the detail page in VIEW state.
            IBizActivityInfo issueBizActivityInfo = new BizActivityInfo()
            {
                Name = "RequirementPlanSignAndIssue",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.ViewPage,
                PageState = "VIEW",
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlanDetail",
            };
            issueBizActivityInfo.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "计划签发");
            issueBizActivityInfo.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "计划签发");
            bizFormInfo.Activities.Add(issueBizActivityInfo);

            // The operation activities keep the same Names as in the contract form. They stay
            // distinct because each belongs to a different form's Activities list.
            IBizActivityInfo beginApproveActivity = new BizActivityInfo()
            {
                Name = "BeginApprove",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.Operation,
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlan",
                OperationName = "BeginApprove"
            };
            beginApproveActivity.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "开始审批");
            beginApproveActivity.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "开始审批");
            bizFormInfo.Activities.Add(beginApproveActivity);

            // Operation activity for ApprovePass on the plan entity.
            IBizActivityInfo approvePassActivity = new BizActivityInfo()
            {
                Name = "ApprovePass",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.Operation,
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlan",
                OperationName = "ApprovePass"
            };
            approvePassActivity.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "审批通过");
            approvePassActivity.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "审批通过");
            bizFormInfo.Activities.Add(approvePassActivity);

            // Operation activity for ApproveNotPass on the plan entity.
            IBizActivityInfo approveNotPassActivity = new BizActivityInfo()
            {
                Name = "ApproveNotPass",
                Alias = new MultilingualField(),
                Description = new MultilingualField(),
                ActivityType = BizActivityType.Operation,
                MetadataObjectName = "VALRELIO.MM.Plan.RequirementPlan",
                OperationName = "ApproveNotPass"
            };
            approveNotPassActivity.Alias.SetValue(new System.Globalization.CultureInfo("zh-CN"), "审批不通过");
            approveNotPassActivity.Description.SetValue(new System.Globalization.CultureInfo("zh-CN"), "审批不通过");
            bizFormInfo.Activities.Add(approveNotPassActivity);
        }

        /// <summary>
        /// Serializes the form into a MemoryStream with the engine, then copies those bytes into a
        /// file with the given name under E:\Test. If serialization throws, no file is touched,
        /// because the directory and file steps come after it.
        /// </summary>
        private void SaveFile(IBizFormInfo bizFormInfo, string fileName)
        {
            // Serializing to memory first means the old file is deleted only after serialization
            // has succeeded.
            using (Stream stream = new MemoryStream())
            {
                MetadataSerializer.Instance.Serialize(bizFormInfo, stream, StudioContext.Engine);
                // Creates the target directory on first use, so the FileStream below does not fail
                // on a missing folder.
                if (!Directory.Exists(@"E:\Test"))
                {
                    Directory.CreateDirectory(@"E:\Test");
                }
                // The name is joined onto the folder as given. A fileName containing path
                // separators would land in a subfolder, which must already exist.
                string strFileName = @"E:\Test\" + fileName;
                // The old file is deleted first because FileMode.OpenOrCreate does not truncate.
                // Without the delete, a new output shorter than the old file would leave the old
                // trailing bytes at the end.
                if (File.Exists(strFileName))
                {
                    File.Delete(strFileName);
                }
                using (Stream writeStream = new FileStream(strFileName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // Rewinds so the read starts at the first serialized byte rather than at the
                    // point where writing stopped.
                    stream.Position = 0;
                    // The buffer is sized to the whole serialized length. The length is cast to
                    // int for Read, so the output must fit in a single int-sized array.
                    byte[] buffer = new byte[stream.Length];
                    // A MemoryStream read returns all remaining bytes in one call, so size equals
                    // stream.Length here. For example, 2048 serialized bytes give size 2048.
                    int size = stream.Read(buffer, 0, (int)stream.Length);
                    // An empty serialization gives size 0, so nothing is written and an empty file
                    // remains.
                    if (0 < size)
                    {
                        writeStream.Write(buffer, 0, size);
                    }
                    // Flushes before the using block disposes the stream, which closes the file.
                    writeStream.Flush();
                }
            }
        }

        /// <summary>
        /// Fetches the root metadata object named VALRELIO.AppFrame.BillTemplate from the engine
        /// into a local, which is the full name CreateBizTemplate gives its template.
        /// </summary>
        private void TestBizTemplate()
        {
            IRootMetadataObject rm = StudioContext.Engine.GetObject("VALRELIO.AppFrame.BillTemplate");
        }

        /// <summary>
        /// Builds the BillTemplate form template with four referenced objects, three page
        /// activities and seven authorization items, then adds it to the project beneath
        /// TargetNode. Unlike the forms above, it is not written through SaveFile.
        /// </summary>
        private void CreateBizTemplate()
        {
            BizFormTemplateInfo bizTemplateForm = new BizFormTemplateInfo();
            bizTemplateForm.Engine = StudioContext.Engine;
            bizTemplateForm.Namespace = "VALRELIO.AppFrame";
            bizTemplateForm.Name = "BillTemplate";
            // Uses MultilingualField.CurrentCulture instead of a fixed zh-CN culture, and writes
            // into the Alias instance the template already holds instead of assigning a new one.
            bizTemplateForm.Alias.SetValue(MultilingualField.CurrentCulture, "单据模板");
            bizTemplateForm.SysVersion = "1.0.0.0";
            bizTemplateForm.BizFormType = BizFormType.Single;

            // Two composite Entity references, a header entity and a detail entity, followed by
            // two Page references.
            bizTemplateForm.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ObjectType = RootObjectType.Entity,
                IsComposite = true
            });
            bizTemplateForm.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.AppFrame.BaseBillDetail",
                ObjectType = RootObjectType.Entity,
                IsComposite = true
            });
            bizTemplateForm.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.AppFrame.BaseBillListPage",
                ObjectType = RootObjectType.Page,
                IsComposite = true
            });
            bizTemplateForm.RefMetadataObjects.Add(new RefMetadataObject()
            {
                MetadataObjectName = "VALRELIO.AppFrame.BaseBillEditPage",
                ObjectType = RootObjectType.Page,
                IsComposite = true
            });
            // A single activityInfo variable is reused. Each new BizActivityInfo is created before
            // its properties are set, so every Add receives a separate object.
            var activityInfo = new BizActivityInfo();
            activityInfo.Name = "ViewList";
            activityInfo.Alias.SetValue(MultilingualField.CurrentCulture, "查看列表");
            activityInfo.ActivityType = BizActivityType.ViewPage;
            // ViewList is the default activity, and the other two set IsDefaultActivity to false
            // explicitly.
            activityInfo.IsDefaultActivity = true;
            activityInfo.MetadataObjectName = "VALRELIO.AppFrame.BillListPage";
            // These page state strings use a different naming style from the VIEW and EDIT states
            // in the forms above. Authorization bindings later match STATE_EDIT and STATE_APPROVAL
            // by exact text.
            activityInfo.PageState = "DefaultState";
            bizTemplateForm.Activities.Add(activityInfo);
            activityInfo = new BizActivityInfo();
            activityInfo.Name = "Edit";
            activityInfo.Alias.SetValue(MultilingualField.CurrentCulture, "编辑明细");
            activityInfo.ActivityType = BizActivityType.ViewPage;
            activityInfo.IsDefaultActivity = false;
            activityInfo.MetadataObjectName = "VALRELIO.AppFrame.BillEditPage";
            activityInfo.PageState = "STATE_EDIT";
            bizTemplateForm.Activities.Add(activityInfo);

            activityInfo = new BizActivityInfo();
            // Audit opens the same edit page as Edit, in the STATE_APPROVAL state.
            activityInfo.Name = "Audit";
            activityInfo.Alias.SetValue(MultilingualField.CurrentCulture, "审批");
            activityInfo.ActivityType = BizActivityType.ViewPage;
            activityInfo.IsDefaultActivity = false;
            activityInfo.MetadataObjectName = "VALRELIO.AppFrame.BillEditPage";
            activityInfo.PageState = "STATE_APPROVAL";
            bizTemplateForm.Activities.Add(activityInfo);

            // Each authorization item has a Name, an Alias, a Label, a Group and a list of
            // bindings. A binding ties the item to a whole page, a page state, a service operation
            // on BaseBill, or a page action.
            var authItem = new BizAuthItemInfo();
            authItem.Name = "View";
            authItem.Alias.SetValue(MultilingualField.CurrentCulture, "查看");
            authItem.Label = AuthItemLabel.ViewAction;
            authItem.Group = "单据维护";
            // The View item grants both pages through Page bindings, then five read-only service
            // operations on BaseBill.
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Page,
                MetadataObjectName = "VALRELIO.AppFrame.BillListPage"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Page,
                MetadataObjectName = "VALRELIO.AppFrame.BillEditPage"
            });
            // Service bindings name the entity and one ServiceOperation each, so every operation
            // needs its own binding.
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "GetEntity"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "GetEntityListCount"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "GetEntityList"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "GetPagedEntityList"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "Exist"
            });
            bizTemplateForm.AuthItems.Add(authItem);

            // Modify binds only the STATE_EDIT state of the edit page, plus the update and save
            // operations.
            authItem = new BizAuthItemInfo();
            authItem.Name = "Modify";
            authItem.Alias.SetValue(MultilingualField.CurrentCulture, "修改");
            authItem.Label = AuthItemLabel.EditAction;
            authItem.Group = "单据维护";
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.PageState,
                MetadataObjectName = "VALRELIO.AppFrame.BillEditPage",
                PageState = "STATE_EDIT"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "UpdateEntity"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "SaveChanges"
            });
            bizTemplateForm.AuthItems.Add(authItem);

            // Add binds STATE_ADD, a state that none of the activities above sets, plus
            // InsertEntity.
            authItem = new BizAuthItemInfo();
            authItem.Name = "Add";
            authItem.Alias.SetValue(MultilingualField.CurrentCulture, "新增");
            authItem.Label = AuthItemLabel.CreateAction;
            authItem.Group = "单据维护";
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.PageState,
                MetadataObjectName = "VALRELIO.AppFrame.BillEditPage",
                PageState = "STATE_ADD"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "InsertEntity"
            });
            bizTemplateForm.AuthItems.Add(authItem);

            // Delete has no page binding, only the two delete service operations.
            authItem = new BizAuthItemInfo();
            authItem.Name = "Delete";
            authItem.Alias.SetValue(MultilingualField.CurrentCulture, "删除");
            authItem.Label = AuthItemLabel.DeleteAction;
            authItem.Group = "单据维护";
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "DeleteEntity"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "DeleteEntityByFilter"
            });
            bizTemplateForm.AuthItems.Add(authItem);

            // Submit uses the Custom label, because none of the standard view, edit, create or
            // delete labels applies.
            authItem = new BizAuthItemInfo();
            authItem.Name = "Submit";
            authItem.Alias.SetValue(MultilingualField.CurrentCulture, "提交");
            authItem.Label = AuthItemLabel.Custom;
            authItem.Group = "单据维护";
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "Submit"
            });
            bizTemplateForm.AuthItems.Add(authItem);


            // Approve sits in a second group string, separate from the four maintenance items and
            // Submit. It binds the STATE_APPROVAL state used by the Audit activity and two
            // approval operations.
            authItem = new BizAuthItemInfo();
            authItem.Name = "Approve";
            authItem.Alias.SetValue(MultilingualField.CurrentCulture, "审核");
            authItem.Label = AuthItemLabel.Custom;
            authItem.Group = "单据管理";
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.PageState,
                MetadataObjectName = "VALRELIO.AppFrame.BillEditPage",
                PageState = "STATE_APPROVAL"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "BeginApprove"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.Service,
                MetadataObjectName = "VALRELIO.AppFrame.BaseBill",
                ServiceOperation = "EndApprove"
            });
            bizTemplateForm.AuthItems.Add(authItem);
            // Print uses WinAction bindings keyed by PageAction names. It covers print and print
            // preview on both the list page and the edit page.
            authItem = new BizAuthItemInfo();
            authItem.Name = "Print";
            authItem.Alias.SetValue(MultilingualField.CurrentCulture, "打印");
            authItem.Label = AuthItemLabel.Custom;
            authItem.Group = "单据管理";
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.WinAction,
                MetadataObjectName = "VALRELIO.AppFrame.BillListPage",
                PageAction = "actPrint"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.WinAction,
                MetadataObjectName = "VALRELIO.AppFrame.BillListPage",
                PageAction = "actPrintPreview"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.WinAction,
                MetadataObjectName = "VALRELIO.AppFrame.BillEditPage",
                PageAction = "actPrint"
            });
            authItem.Bindings.Add(new AuthBindingInfo()
            {
                BindingType = AuthBindingType.WinAction,
                MetadataObjectName = "VALRELIO.AppFrame.BillEditPage",
                PageAction = "actPrintPreview"
            });
            bizTemplateForm.AuthItems.Add(authItem);
            // MasterEntityName is set only after the auth items but before the template is added
            // to the project, so it is in place when AddMetadataObject runs.
            bizTemplateForm.MasterEntityName = "VALRELIO.AppFrame.BaseBill";

            // Hands the finished template to the project manager, with TargetNode as the node it
            // is added under.
            HierarchyNodeExtension.AddMetadataObject(TargetNode.ProjectMgr, bizTemplateForm, TargetNode);
        }

        /// <summary>
        /// Creates the Bill form, links it to the template found under the full name
        /// VALRELIO.AppFrame.BillTemplate, registers it with the engine, and keeps it in _bizForm
        /// for CreateBizPage.
        /// </summary>
        private void CreateBizForm()
        {
            BizFormInfo bizForm = new BizFormInfo();

            bizForm.Engine = StudioContext.Engine;
            bizForm.Namespace = "VALRELIO.AppFrame";
            bizForm.Name = "Bill";
            bizForm.Alias = new MultilingualField();
            bizForm.BizFormType = BizFormType.Single;
            // The field is set before the remaining properties, so CreateBizPage sees the same
            // object once this method finishes.
            _bizForm = bizForm;

            // Unlike the template, the alias uses StudioContext.CurrentCulture.
            _bizForm.Alias.SetValue(StudioContext.CurrentCulture, "单据管理");
            // The template lookup goes by the same full name that CreateBizTemplate produces from
            // its Namespace and Name.
            _bizForm.Template = StudioContext.Engine.GetObject<BizFormTemplateInfo>("VALRELIO.AppFrame.BillTemplate");
            _bizForm.MasterEntityName = "VALRELIO.AppFrame.BaseBill";

            // Registration comes last, after Template and MasterEntityName are set.
            StudioContext.Engine.AddObject(_bizForm);
        }

        /// <summary>
        /// Form shared between CreateBizForm, which assigns it, and CreateBizPage, which reads it.
        /// It stays null until CreateBizForm runs.
        /// </summary>
        BizFormInfo _bizForm;
        /// <summary>
        /// Builds a throwaway form that holds one page, wraps the contract entity in a
        /// BizEntityInfo bound to that form, and walks its RefEntities without acting on them.
        /// </summary>
        private void RefEntityTest()
        {
            var bizForm = new BizFormInfo();
            bizForm.Engine = StudioContext.Engine;
            bizForm.Pages.Add(new BizPageInfo(bizForm, "VALRELIO.MM.Contract.MPCDetail"));
            var bizEntity = new BizEntityInfo(bizForm, "VALRELIO.MM.Contract.MatPurchaseContract");
            foreach (var item in bizEntity.RefEntities)
            {

            }
        }

        /// <summary>
        /// Resolves the bill list page from the engine and wraps it in a BizPageInfo bound to
        /// _bizForm. It then reads page size and walks the views, reading properties for each kind
        /// of view it recognizes.
        /// </summary>
        private void CreateBizPage()
        {
            // GetObject<IPageInfo> supplies the page, and its FullName is what the BizPageInfo
            // constructor receives.
            IPageInfo pageInfo = StudioContext.Engine.GetObject<IPageInfo>("VALRELIO.AppFrame.BillListPage");
            IBizPageInfo bizPageInfo = new BizPageInfo(_bizForm, pageInfo.FullName);
            var views = bizPageInfo.Views;
            var width = bizPageInfo.PageWidth;
            var height = bizPageInfo.PageHeight;
            // The type checks run in order: toolbar, tab, grid, then entity view. A view matching
            // none of them is passed over.
            foreach (var view in views)
            {
                // Each branch tests with is and then casts with as, so the cast never yields null
                // inside its branch.
                if (view is IBizToolbarViewInfo)
                {
                    var objView = view as IBizToolbarViewInfo;
                    var toolList = objView.Categories;
                    // Toolbar views hold categories, and each category holds its own Items list.
                    foreach (var tools in toolList)
                    {
                        var count = tools.AlignType;
                        var toolCount = tools.CategoryType;
                        foreach (var tool in tools.Items)
                        {

                        }
                    }
                }
                else if (view is IBizTabViewInfo)
                {
                    var objView = view as IBizTabViewInfo;
                    var index = objView.ActiveTabIndex;
                    var oposition = objView.TabPosition;
                    var tabs = objView.Tabs;
                    // Each tab exposes the view it refers to through RefView.
                    foreach (var tab in tabs)
                    {
                        var tabref = tab.RefView;
                    }
                }
                else if (view is IBizGridViewInfo)
                {
                    // Grid views expose columns, headers, selection and row display flags, the
                    // data source name and their size.
                    var objView = view as IBizGridViewInfo;
                    var columns = objView.Columns;
                    var allow = objView.AllowMultiRowSelect;
                    var datasource = objView.DataSourceName;
                    var count = objView.Headers;
                    var footrow = objView.ShowFootRow;
                    var showrow = objView.ShowRowNumber;
                    var wg = objView.Width;
                    var heighg = objView.Height;
                }
                else if (view is IBizEntityViewInfo)
                {
                    var objView = view as IBizEntityViewInfo;
                    var categories = objView.Categories;
                    var style = objView.CategoryStyle;
                    var databasename = objView.DataSourceName;

                    // Entity views group their fields into categories, and each category carries
                    // its own layout, label width and row and column counts.
                    foreach (var item in objView.Categories)
                    {
                        var colCount = item.ColCount;
                        var fields = item.Fields;
                        var label = item.LabelWidth;
                        var layout = item.LayoutStyle;
                        var name = item.Name;
                        var rowcount = item.RowCount;
                        var text = item.Text;
                        foreach (var col in item.Fields)
                        {

                        }
                    }
                }
            }
        }
    }
}
