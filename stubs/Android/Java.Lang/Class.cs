// Stand-in for the Android platform (no Android here): Java.Lang.Class and Java.Lang.Reflect.Method,
// answered from the .NET type of the object (a Java getter "getX" finds the method or property X).
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        private readonly Type m_type;

        internal Class(Type type)
        {
            m_type = type;
        }

        /// <summary>
        /// Java's getMethod matches the exact name and parameter types; this matches the name in
        /// any case and only the count of parameters, and it throws a plain Exception rather than
        /// NoSuchMethodException.
        /// </summary>
        public Java.Lang.Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            string lName = name.StartsWith("get") ? name.Substring(3) : name;
            MethodInfo lMethod = m_type.GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == parameterTypes.Length);
            PropertyInfo lProperty = m_type.GetProperty(lName);
            if (lMethod == null && lProperty == null)
            {
                throw new Java.Lang.Exception("NoSuchMethodException: " + name);
            }
            return new Java.Lang.Reflect.Method(lMethod, lProperty);
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly MethodInfo m_method;
        private readonly PropertyInfo m_property;

        internal Method(MethodInfo method, PropertyInfo property)
        {
            m_method = method;
            m_property = property;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            object lResult = m_method != null ? m_method.Invoke(obj, args) : m_property.GetValue(obj);
            return lResult as Java.Lang.Object ?? (lResult == null ? null : new Java.Lang.String(lResult.ToString()));
        }
    }
}
