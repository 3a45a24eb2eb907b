using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    /// <summary>
    /// 数据源选项页。The list is edited in DataSourceOptionsCtrl and stored as XML in the hidden
    /// DataSourcesXml setting, since a page keeps its settings as strings.
    /// </summary>
    [Guid("F9BCC28A-9136-4D94-9EE1-93DAF88C1A74")]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public class DataSourceOptions : AbstractStudioOptionPage
    {
        private List<StudioDataSource> _studioDataSources = new List<StudioDataSource>();

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<StudioDataSource> StudioDataSources
        {
            get { return _studioDataSources; }
            set { _studioDataSources = value ?? new List<StudioDataSource>(); }
        }

        /// <summary>
        /// The data sources serialized as XML; this is what is persisted.
        /// </summary>
        [Browsable(false)]
        public string DataSourcesXml
        {
            get
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<StudioDataSource>));
                using (StringWriter writer = new StringWriter())
                {
                    serializer.Serialize(writer, _studioDataSources);
                    return writer.ToString();
                }
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    _studioDataSources = new List<StudioDataSource>();
                    return;
                }
                XmlSerializer serializer = new XmlSerializer(typeof(List<StudioDataSource>));
                using (StringReader reader = new StringReader(value))
                {
                    _studioDataSources = (List<StudioDataSource>)serializer.Deserialize(reader);
                }
            }
        }

        protected override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                return new DataSourceOptionsCtrl
                {
                    Location = new System.Drawing.Point(0, 0),
                    Owner = this
                };
            }
        }

        /// <summary>
        /// Called by DataSourceOptionsCtrl after every change of the list.
        /// </summary>
        public void SaveDataSources()
        {
            this.SaveSettingsToStorage();
        }

        public override void AssignToGlobalContext()
        {
            StudioGlobalContext.DataSources = new List<StudioDataSource>(_studioDataSources);
        }
    }
}
