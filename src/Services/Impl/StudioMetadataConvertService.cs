/*
 * Finds which open metadata project holds a given metadata full name and returns that project's
 * prefix-code property. Each project's design-time engine is asked whether it has the object. Any
 * failure is rethrown as a new exception that carries the original message.
 */
using System;
using VALRELIO.Studio.Metadata.Service;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    /// <summary>
    /// 在Visual Studio内，获取元数据相关的服务
    /// </summary>
    internal class StudioMetadataConvertService : IStudioMetadataConvertService
    {
        /// <summary>
        /// 根据元数据的全名，获取该元数据所在项目的项目前缀编码
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public string GetProjectPrefixCode(string fullName)
        {
            try
            {
                MetadataProjectNode projectNode = null;

                //根据元数据全名，去遍历每个项目，看那个项目中存在该元数据
                //如果找到一个项目，就把该项目的前缀编码取出来
                foreach (MetadataProjectNode tempProjectNode in DesignerPackage.Instance.MetadataProjects)
                {
                    IMetadataDesigntimeEngine engine = tempProjectNode.GetStudioContext().Engine;
                    if (engine != null)
                    {
                        // The loop does not break. When several projects hold the same full name,
                        // the last one in solution order supplies the prefix.
                        if (engine.HasObject(fullName))
                        {
                            projectNode = tempProjectNode;
                        }
                    }
                }

                if (projectNode != null)
                {
                    return projectNode.GetProjectProperty(GeneralPropertyPageTag.PrefixCode.ToString());
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is copied into the new exception. The original exception is not
                // attached as its inner exception.
                throw new Exception(string.Format("元数据转换时，获取项目前缀出错：{0}.", ex.Message));
            }
            // Null is returned when no engine reports the object, and also when no projects are
            // open.
            return null;
          
        }
    }
}
