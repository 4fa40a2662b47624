// Stand-in for the Android platform (no Android here): Android.OS.Bundle, a map of named values.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>
    /// Values live in a .NET dictionary; Get returns an int as a Java.Lang.String of its text,
    /// where Android gives a boxed Java.Lang.Integer.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        internal Bundle(Bundle other)
        {
            m_values = new Dictionary<string, object>(other.m_values);
        }

        public Java.Lang.Object Get(string key)
        {
            object lValue = Value(key);
            return lValue as Java.Lang.Object ?? (lValue == null ? null : new Java.Lang.String(lValue is bool b ? (b ? "true" : "false") : lValue.ToString()));
        }

        public int GetInt(string key)
        {
            return Value(key) is int lValue ? lValue : 0;
        }

        public string GetString(string key)
        {
            return Value(key) as string;
        }

        public ICollection<string> KeySet()
        {
            return new List<string>(m_values.Keys);
        }

        public void PutInt(string key, int value)
        {
            m_values[key] = value;
        }

        public void PutString(string key, string value)
        {
            m_values[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return m_values.ContainsKey(key);
        }

        internal object Value(string key)
        {
            return key != null && m_values.TryGetValue(key, out object lValue) ? lValue : null;
        }

        internal void Put(string key, object value)
        {
            m_values[key] = value;
        }
    }
}
