// Stand-in for the maker's metadata model editors (VALRELIO.Studio.Controls.Editor.*): each is the property-grid editor of StudioModelEditorBaseCtrl over its model type.
using System;
using System.Windows.Forms;
using VALRELIO.Studio.Controls.Common;

namespace VALRELIO.Studio.Controls.Editor.Entity
{
    public class EntityCtrl : StudioModelEditorBaseCtrl
    {
        public EntityCtrl()
        {
            this.Name = "EntityCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Table
{
    public class TableCtrl : StudioModelEditorBaseCtrl
    {
        public TableCtrl()
        {
            this.Name = "TableCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Enumeration
{
    public class EnumCtrl : StudioModelEditorBaseCtrl
    {
        public EnumCtrl()
        {
            this.Name = "EnumCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Query
{
    public class QueryCtrl : StudioModelEditorBaseCtrl
    {
        public QueryCtrl()
        {
            this.Name = "QueryCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Service
{
    public class ServiceCtrl : StudioModelEditorBaseCtrl
    {
        public ServiceCtrl()
        {
            this.Name = "ServiceCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Page
{
    public class PageCtrl : StudioModelEditorBaseCtrl
    {
        public PageCtrl()
        {
            this.Name = "PageCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Poco
{
    public class PocoCtrl : StudioModelEditorBaseCtrl
    {
        public PocoCtrl()
        {
            this.Name = "PocoCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.NamedSql
{
    public class NamedSqlCtrl : StudioModelEditorBaseCtrl
    {
        public NamedSqlCtrl()
        {
            this.Name = "NamedSqlCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Resource
{
    public class ResourceCtrl : StudioModelEditorBaseCtrl
    {
        public ResourceCtrl()
        {
            this.Name = "ResourceCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Packages
{
    public class PackagesCtrl : StudioModelEditorBaseCtrl
    {
        public PackagesCtrl()
        {
            this.Name = "PackagesCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.DataDict
{
    public class DataDictCtrl : StudioModelEditorBaseCtrl
    {
        public DataDictCtrl()
        {
            this.Name = "DataDictCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.BizDim
{
    public class BizDimensionCtrl : StudioModelEditorBaseCtrl
    {
        public BizDimensionCtrl()
        {
            this.Name = "BizDimensionCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Diagram
{
    /// <summary>
    /// 实体关系图（.diagram）
    /// </summary>
    public class EntityDiagramCtrl : StudioModelEditorBaseCtrl
    {
        public EntityDiagramCtrl()
        {
            this.Name = "EntityDiagramCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.BI
{
    /// <summary>
    /// BI 维度（.bidim）
    /// </summary>
    public class BIDimensionCtrl : StudioModelEditorBaseCtrl
    {
        public BIDimensionCtrl()
        {
            this.Name = "BIDimensionCtrl";
        }
    }

    /// <summary>
    /// BI 主题（.bitheme）
    /// </summary>
    public class BIThemeCtrl : StudioModelEditorBaseCtrl
    {
        public BIThemeCtrl()
        {
            this.Name = "BIThemeCtrl";
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.BizForm
{
    /// <summary>
    /// 业务表单（及表单模板、明细模板）编辑器；"测试运行" 按钮交给宿主执行
    /// </summary>
    public class BizFormEditor : StudioModelEditorBaseCtrl
    {
        public BizFormEditor()
        {
            this.Name = "BizFormEditor";
            var bar = new ToolStrip();
            bar.Dock = DockStyle.Top;
            var testRun = new ToolStripButton("测试运行");
            testRun.Name = "TestRun";
            testRun.Click += delegate
            {
                if (DelegateTestRun != null)
                {
                    DelegateTestRun(this, EventArgs.Empty);
                }
            };
            bar.Items.Add(testRun);
            this.Controls.Add(bar);
        }

        public event EventHandler DelegateTestRun;
    }

    /// <summary>
    /// 业务数据类型模板（.bizdatatype）
    /// </summary>
    public class BizDataTypeEditor : StudioModelEditorBaseCtrl
    {
        public BizDataTypeEditor()
        {
            this.Name = "BizDataTypeEditor";
        }
    }
}
