// Stand-in for the host program's late-bound COM wrapper: no COM here, the class is found by its ProgId attribute.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DRAVABEX.Runtime.InteropServices
{
    public class COMWrapper : IDisposable
    {
        private readonly object _instance;

        public COMWrapper(string progId)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).FirstOrDefault(t => HasProgId(t, progId));
            if (type == null)
            {
                throw new COMException("Klasse nicht registriert: " + progId, unchecked((int)0x80040154));
            }
            _instance = Activator.CreateInstance(type);
        }

        /// <summary>Reads a property; args are the indexes of a parameterised property.</summary>
        public object PropertyGet(string name, params object[] args)
        {
            return Property(name).GetValue(_instance, args);
        }

        public void PropertyLet(string name, object value)
        {
            Property(name).SetValue(_instance, value);
        }

        public void Dispose()
        {
            (_instance as IDisposable)?.Dispose();
        }

        private PropertyInfo Property(string name)
        {
            return _instance.GetType().GetProperty(name) ?? throw new MissingMemberException(_instance.GetType().Name, name);
        }

        private static bool HasProgId(Type type, string progId)
        {
            try
            {
                return type.IsClass && !type.IsAbstract && type.GetCustomAttribute<ProgIdAttribute>(false)?.Value == progId;
            }
            catch (Exception)
            {
                // An attribute whose assembly cannot be loaded: not the class sought.
                return false;
            }
        }

        private static Type[] Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
            catch (NotSupportedException)
            {
                return Type.EmptyTypes;
            }
        }
    }
}
