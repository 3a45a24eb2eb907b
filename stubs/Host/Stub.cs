// Stands in for Visual Studio (the host): interop objects whose calls go by member name to small handler classes,
// and the host's OLE service provider.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace StudioHost
{
    /// <summary>
    /// A VS interop interface (e.g. IVsSolution, EnvDTE.Solution) over a handler object: each call runs the
    /// handler's member of the same name and parameter count; members nobody calls answer E_NOTIMPL or throw.
    /// </summary>
    internal sealed class Stub : RealProxy, IRemotingTypeInfo
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private readonly object _handler;
        private readonly Type _type;
        private readonly Type[] _also;

        private Stub(Type type, object handler, Type[] also)
            : base(type)
        {
            this._handler = handler;
            this._type = type;
            this._also = also;
        }

        public string TypeName { get; set; }

        /// <summary>Also castable to the interfaces that share a base with it (EnvDTE.Solution and EnvDTE80.Solution2 share _Solution);
        /// IEnumerable alone is no shared base, as a COM collection is no IEnumerable&lt;T&gt;.</summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsAssignableFrom(_type) || _type.GetInterfaces().Intersect(fromType.GetInterfaces()).Any(i => i != typeof(System.Collections.IEnumerable)) || _also.Any(fromType.IsAssignableFrom);
        }

        /// <summary>A stub of T that is also castable to the other interfaces given (VS's solution is also an IVsHierarchy).</summary>
        public static T Of<T>(object handler, params Type[] also)
        {
            return (T)new Stub(typeof(T), handler, also).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            if (method.Name == "Equals" && args.Length == 1 && method.DeclaringType == typeof(object))
            {
                // Two stubs are equal when they are the same proxy (lists and dictionaries of hierarchies compare them).
                bool same = args[0] != null && RemotingServices.IsTransparentProxy(args[0]) && RemotingServices.GetRealProxy(args[0]) == this;
                return new ReturnMessage(same, args, args.Length, call.LogicalCallContext, call);
            }
            var target = this._handler.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == method.Name && m.GetParameters().Length == args.Length);
            if (target == null)
            {
                Console.Error.WriteLine("(host: {0}.{1} not implemented)", method.DeclaringType.Name, method.Name);
                if (method.ReturnType == typeof(int))
                {
                    return new ReturnMessage(E_NOTIMPL, args, args.Length, call.LogicalCallContext, call);
                }
                return new ReturnMessage(new NotImplementedException(method.DeclaringType.Name + "." + method.Name), call);
            }
            try
            {
                object ret = target.Invoke(this._handler, args);
                if (method.ReturnType == typeof(void))
                {
                    ret = null;
                }
                return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }

        public static IntPtr ToPointer(object o)
        {
            return o == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(o);
        }

        public static object FromPointer(IntPtr p)
        {
            if (p == IntPtr.Zero)
            {
                return null;
            }
            // Not released: a callee may hand out one reference for two pointers, and Mono aborts on a release too many.
            return Marshal.GetObjectForIUnknown(p);
        }
    }

    /// <summary>
    /// The host's service provider (SVs… guid → service object). QueryService hands the object back as its
    /// IUnknown pointer (Marshal.GetIUnknownForObject, AddRef'd); the caller turns it back with
    /// Marshal.GetObjectForIUnknown and releases it.
    /// </summary>
    internal sealed class ServiceProvider : Microsoft.VisualStudio.OLE.Interop.IServiceProvider, System.IServiceProvider
    {
        private readonly Dictionary<Guid, object> _services = new Dictionary<Guid, object>();

        public void Add(Type serviceType, object service)
        {
            this._services[serviceType.GUID] = service;
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            object service;
            if (!this._services.TryGetValue(guidService, out service))
            {
                ppvObject = IntPtr.Zero;
                return unchecked((int)0x80004002); // E_NOINTERFACE
            }
            ppvObject = Marshal.GetIUnknownForObject(service);
            return 0;
        }

        public object GetService(Type serviceType)
        {
            object service;
            this._services.TryGetValue(serviceType.GUID, out service);
            return service;
        }
    }

    /// <summary>A COM enumerator (IEnumHierarchies, IEnumWindowFrames) over a list.</summary>
    internal sealed class ComEnum<T>
    {
        private readonly List<T> _items;
        private int _next;

        public ComEnum(List<T> items)
        {
            _items = items;
        }

        public int Next(uint celt, T[] rgelt, out uint pceltFetched)
        {
            pceltFetched = 0;
            while (pceltFetched < celt && _next < _items.Count)
            {
                rgelt[pceltFetched++] = _items[_next++];
            }
            return pceltFetched == celt ? 0 : 1;
        }

        public int Skip(uint celt)
        {
            _next += (int)celt;
            return 0;
        }

        public int Reset()
        {
            _next = 0;
            return 0;
        }
    }
}
