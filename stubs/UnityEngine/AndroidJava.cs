// Stand-in for the Unity engine's bridge to Android (AndroidJavaClass, AndroidJavaObject). There is
// no Java here: a class name maps to a C# stand-in marked [JavaClass("name")], and calls go to its
// methods of the same name (static for CallStatic/GetStatic, on an instance for Call/Get).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class JavaClassAttribute : Attribute { public readonly string Name; public JavaClassAttribute(string name) { Name = name; } }

    /// <summary>
    /// Setting debug does nothing in this stub; in Unity it makes the AndroidJava classes log extra
    /// information.
    /// </summary>
    public static class AndroidJNIHelper { public static bool debug; }

    public class AndroidJavaObject : IDisposable
    {
        static Dictionary<string, Type> _classes;
        protected readonly Type _type;
        internal object _instance;

        static Type Lookup(string className)
        {
            if (_classes == null)
                _classes = TypeIndex.All.Select(t => (t, a: t.GetCustomAttribute<JavaClassAttribute>())).Where(x => x.a != null).ToDictionary(x => x.a.Name, x => x.t);
            if (!_classes.TryGetValue(className, out var type)) throw new Exception("java.lang.ClassNotFoundException: " + className);
            return type;
        }

        public AndroidJavaObject(string className, params object[] args)
        {
            _type = Lookup(className);
            if (!(this is AndroidJavaClass)) _instance = Activator.CreateInstance(_type, args.Select(Unwrap).ToArray());
        }
        internal AndroidJavaObject(object instance) { _instance = instance; _type = instance.GetType(); }

        static object Unwrap(object a) { return a is AndroidJavaObject o ? o._instance : a; }
        static object Wrap(object r) { return r != null && r.GetType().GetCustomAttribute<JavaClassAttribute>() != null ? new AndroidJavaObject(r) : r; }

        object Invoke(string method, bool isStatic, object[] args)
        {
            var flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            // An overload is picked by name and argument count only, unlike Unity, which builds a
            // JNI signature from the argument types.
            var m = _type.GetMethods(flags).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + _type.Name + "." + method);
            try { return Wrap(m.Invoke(isStatic ? null : _instance, args.Select(Unwrap).ToArray())); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
        object Field(string name, bool isStatic)
        {
            var f = _type.GetField(name, BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance));
            if (f == null) throw new Exception("java.lang.NoSuchFieldError: " + name);
            return Wrap(f.GetValue(isStatic ? null : _instance));
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, false, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, false, args); }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, true, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(methodName, true, args); }
        public T Get<T>(string fieldName) { return (T)Field(fieldName, false); }
        public T GetStatic<T>(string fieldName) { return (T)Field(fieldName, true); }
        /// <summary>
        /// Dispose does nothing here, while Unity's releases the reference to the Java object.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
