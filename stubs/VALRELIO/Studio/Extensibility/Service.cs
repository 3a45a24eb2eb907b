// Stand-in for the maker's studio service registry (VALRELIO.Studio.Extensibility.Service): providers registered by the package and add-ins, looked up by interface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.Studio.Extensibility.Service
{
    /// <summary>
    /// 服务提供者：一个接口可有多个实现
    /// </summary>
    public interface IStudioServiceProvider
    {
        T[] GetService<T>();
    }

    /// <summary>
    /// 从程序集中注册的服务：公开的具体类（有无参构造函数）按其实现的 I…Service 接口注册
    /// </summary>
    public class DefaultServiceProvider : IStudioServiceProvider
    {
        private static readonly DefaultServiceProvider _instance = new DefaultServiceProvider();
        private readonly Dictionary<Type, List<object>> _services = new Dictionary<Type, List<object>>();
        private readonly object _lock = new object();
        private bool _registered;

        public static DefaultServiceProvider Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// 创建程序集中服务类的实例，按其实现的服务接口注册
        /// </summary>
        public void RegistServices(Assembly assembly)
        {
            if (assembly == null)
            {
                return;
            }
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types)
            {
                if (!type.IsClass || type.IsAbstract || !type.IsPublic || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }
                Type[] serviceTypes = type.GetInterfaces().Where(IsServiceInterface).ToArray();
                if (serviceTypes.Length == 0)
                {
                    continue;
                }
                object service = Activator.CreateInstance(type);
                lock (_lock)
                {
                    foreach (Type serviceType in serviceTypes)
                    {
                        List<object> list;
                        if (!_services.TryGetValue(serviceType, out list))
                        {
                            list = new List<object>();
                            _services.Add(serviceType, list);
                        }
                        list.Add(service);
                    }
                }
            }
            if (!_registered)
            {
                _registered = true;
                StudioServiceManager.RegistServiceProvider(this);
            }
        }

        private static bool IsServiceInterface(Type type)
        {
            return type.Name.Length > 8 && type.Name.StartsWith("I", StringComparison.Ordinal)
                && type.Name.EndsWith("Service", StringComparison.Ordinal) && type != typeof(IStudioServiceProvider);
        }

        public T[] GetService<T>()
        {
            lock (_lock)
            {
                List<object> list;
                if (!_services.TryGetValue(typeof(T), out list))
                {
                    return new T[0];
                }
                return list.Cast<T>().ToArray();
            }
        }
    }

    /// <summary>
    /// 全部已注册的服务提供者；取服务时按注册顺序取第一个
    /// </summary>
    public static class StudioServiceManager
    {
        private static readonly List<IStudioServiceProvider> _providers = new List<IStudioServiceProvider>();
        private static readonly object _lock = new object();

        public static void RegistServiceProvider(IStudioServiceProvider provider)
        {
            if (provider == null)
            {
                return;
            }
            lock (_lock)
            {
                if (!_providers.Contains(provider))
                {
                    _providers.Add(provider);
                }
            }
        }

        /// <summary>
        /// 第一个提供者给出的第一个实现；没有时为 default(T)
        /// </summary>
        public static T GetService<T>()
        {
            T[] services = GetServices<T>();
            return services.Length > 0 ? services[0] : default(T);
        }

        public static T[] GetServices<T>()
        {
            IStudioServiceProvider[] providers;
            lock (_lock)
            {
                providers = _providers.ToArray();
            }
            var result = new List<T>();
            foreach (IStudioServiceProvider provider in providers)
            {
                T[] services = provider.GetService<T>();
                if (services != null)
                {
                    result.AddRange(services.Where(s => s != null));
                }
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// 执行一段 GSQL 的结果
    /// </summary>
    public class GSqlExcuteResult
    {
        public GSqlExcuteResult(bool result, string errorMessage)
        {
            Result = result;
            ErrorMessage = errorMessage;
        }

        public bool Result { get; private set; }

        public string ErrorMessage { get; private set; }
    }

    /// <summary>
    /// 执行 GSQL 的服务
    /// </summary>
    public interface IGSqlExcuteService
    {
        GSqlExcuteResult ExcuteGSql(string gsql);
    }
}

namespace VALRELIO.Studio.Extensibility.Service.Interfaces
{
    /// <summary>
    /// 给出增量脚本所用的表模型的服务
    /// </summary>
    public interface IStudioCreateDeltaScriptService
    {
        IDataTableInfo GetDeltaAssemblyTable(string fullName);
    }
}
