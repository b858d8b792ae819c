// Stand-in for the host's COM helpers. There is no running object table here: GetActiveObject
// creates the class of the loaded assemblies that carries the ProgId, as a running application
// would answer, and otherwise fails as COM does for an application that is not running.
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        public static object GetActiveObject(string progId)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId);
            if (type == null)
                throw new COMException($"Operation unavailable: no running application is registered as {progId}.", MK_E_UNAVAILABLE);
            return Unwrapped(() => Activator.CreateInstance(type));
        }

        /// <summary>The call's result; an exception it throws reaches the caller unwrapped, as a COM call's does.</summary>
        internal static object Unwrapped(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        /// <summary>Late-bound access to the object's members, as through IDispatch.</summary>
        public static dynamic AsDynamic(object target) => new ReflectionDynamicWrapper(target);

        private class ReflectionDynamicWrapper : DynamicObject
        {
            private const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance;
            private readonly object _target;

            public ReflectionDynamicWrapper(object target)
            {
                _target = target ?? throw new ArgumentNullException(nameof(target));
            }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = Invoke(binder.Name, BindingFlags.GetProperty, null);
                return true;
            }

            public override bool TrySetMember(SetMemberBinder binder, object value)
            {
                Invoke(binder.Name, BindingFlags.SetProperty, new[] { value });
                return true;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                result = Invoke(binder.Name, BindingFlags.InvokeMethod, args);
                return true;
            }

            private object Invoke(string name, BindingFlags access, object[] args) =>
                MarshalEx.Unwrapped(() => _target.GetType().InvokeMember(name, Members | access, null, _target, args));
        }
    }
}
