/*
 * Registers one instance of each built-in studio service under its interface type and hands them
 * out by type. The table is filled once, in the constructor. GetService returns a new array of the
 * registered objects cast to the requested type, or an empty array when the type is not
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Studio.Extensibility.Service;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.VSExtension.Designer.Services.Impl;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Controls.Editor.Page.ResLib;
using VALRELIO.Studio.Extensibility.Service.Interfaces;
using VALRELIO.Studio.Controls.Editor.BizForm.NewWizard;
using VALRELIO.Studio.Controls.Common.Service;
using VALRELIO.Studio.Metadata.Service;

namespace VALRELIO.Studio.VSExtension.Designer.Services
{
    public class StudioInternalServiceProvider : IStudioServiceProvider
    {
        /// <summary>
        /// 提供了整个系统中，所有的服务
        ///     Key: 服务的类型    Value:服务的具体提供对象
        /// </summary>
        private Dictionary<Type, object[]> _services=new Dictionary<Type, object[]>();

        /// <summary>
        /// Registration happens here, so the table is complete before any GetService call.
        /// </summary>
        public StudioInternalServiceProvider()
        {
            RegistService();
        }



        /// <summary>
        /// 注册IStudio的内置服务
        /// </summary>
        private void RegistService()
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so each interface can be
            // registered only once. Each provider is created once per
            // StudioInternalServiceProvider instance, and all callers of that instance share it.
            _services.Add(typeof(IStudioEditorService), new object[]  {new StudioEditorService()} );
            _services.Add(typeof(IStudioSlnContainerService), new object[] { new StudioSlnContainerService()});
            _services.Add(typeof(INavigatorUIActionService), new object[] { new DefaultNavigatorActionBuildService()});
            _services.Add(typeof(IGSqlExcuteService), new object[] { new GSqlExcuteService()});
            _services.Add(typeof(IStudioMetadataSelectService), new object[] { new StudioMetadataSelectService() });
            _services.Add(typeof(IStudioPinyinService), new object[] { new StudioPinyinService() });
            _services.Add(typeof(INavigatorActionStatusService), new object[] { new NavigatorActionStatusService() });
            _services.Add(typeof(IStudioUIResLibService), new object[] { new StudioUIResLibService() });
            _services.Add(typeof(IStudioBizMetadataSelectService), new object[] { new StudioBizMetadataSelectService() });
            _services.Add(typeof(ISysMetadataObjectFileService), new object[] { new SysMetadataObjectFileService() });
            _services.Add(typeof(IStudioCreateDeltaScriptService), new object[] {new StudioCreateDeltaScriptService()});

            _services.Add(typeof(IStudioBizNewWizardService), new object[] { new StudioBizNewWizardService() });
            _services.Add(typeof(IStudioQueryFullNameDialogService), new object[] { new StudioQueryFullNameDialogService() });
            _services.Add(typeof(IStudioMetadataConvertService), new object[] { new StudioMetadataConvertService() });
        }

        public T[] GetService<T>()
        {
            Type key=typeof(T);
            if (_services.ContainsKey(key))
            {
                object[] values = _services[key];
                List<T> list=new List<T>();
                // The (T) cast throws InvalidCastException for a registered object that does not
                // implement T. Callers receive a fresh array, so changing it leaves the table
                // untouched.
                Array.ForEach(values, item => list.Add((T)item));

                return list.ToArray();
            }
            // An unregistered type yields an empty array, never null.
            return new T[]{ }; 
       }
    }
}
