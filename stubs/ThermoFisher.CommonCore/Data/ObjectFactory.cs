// Stand-in for the instrument vendor's CommonCore data SDK (late-bound object factory).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace ThermoFisher.CommonCore.Data
{
    /// <summary>
    /// Calls a method found by name at run time: the type is looked up in the named assembly file if it is
    /// loaded or lies beside this assembly, else in any loaded assembly that holds a type of that full name
    /// (this stand-in holds the reader/writer types itself).
    /// </summary>
    public class ObjectFactory<T>
    {
        private readonly MethodInfo _method;
        private readonly Type _type;
        private readonly bool _isStatic;

        public ObjectFactory(string typeName, string assemblyFile, string methodName, Type[] signature, bool isStaticMethod)
        {
            _type = FindType(typeName, assemblyFile);
            if (_type == null)
            {
                throw new TypeLoadException("Type " + typeName + " not found in " + assemblyFile);
            }
            _isStatic = isStaticMethod;
            var flags = BindingFlags.Public | (isStaticMethod ? BindingFlags.Static : BindingFlags.Instance);
            _method = _type.GetMethod(methodName, flags, null, signature ?? Type.EmptyTypes, null);
            if (_method == null)
            {
                throw new MissingMethodException(typeName, methodName);
            }
        }

        /// <summary>Calls the method with the arguments and returns its result as T.</summary>
        public T SpecifiedMethod(object[] args)
        {
            object target = _isStatic ? null : Activator.CreateInstance(_type);
            try
            {
                return (T)_method.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        private static Type FindType(string typeName, string assemblyFile)
        {
            string assemblyName = Path.GetFileNameWithoutExtension(assemblyFile ?? string.Empty);
            var loaded = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var a in loaded.Where(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase)))
            {
                var t = a.GetType(typeName, false);
                if (t != null) return t;
            }
            string beside = Path.Combine(Path.GetDirectoryName(typeof(ObjectFactory<T>).Assembly.Location) ?? string.Empty, assemblyFile ?? string.Empty);
            if (!string.IsNullOrEmpty(assemblyFile) && File.Exists(beside))
            {
                var t = Assembly.LoadFrom(beside).GetType(typeName, false);
                if (t != null) return t;
            }
            foreach (var a in loaded)
            {
                var t = a.GetType(typeName, false);
                if (t != null) return t;
            }
            return null;
        }
    }
}
