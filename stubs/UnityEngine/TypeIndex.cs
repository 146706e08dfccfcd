// Stand-in for the Unity engine: finds the game's types by name, as the engine knows every script.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class TypeIndex
    {
        static List<Type> _types;

        /// <summary>Every type of the program and the assemblies it references.</summary>
        public static IEnumerable<Type> All
        {
            get
            {
                if (_types != null) return _types;
                var seen = new HashSet<string>();
                var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                foreach (var dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    try { queue.Enqueue(Assembly.Load(AssemblyName.GetAssemblyName(dll))); } catch (BadImageFormatException) { }
                var list = new List<Assembly>();
                while (queue.Count > 0)
                {
                    var a = queue.Dequeue();
                    if (!seen.Add(a.FullName)) continue;
                    list.Add(a);
                    foreach (var r in a.GetReferencedAssemblies())
                        if (!seen.Contains(r.FullName) && !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft"))
                            try { queue.Enqueue(Assembly.Load(r)); } catch (System.IO.FileNotFoundException) { }
                }
                _types = list.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } }).ToList();
                return _types;
            }
        }
    }
}
