// Stand-in for the Android platform (no Android here): Android.Content.ISharedPreferences, kept as
// Android keeps them: one XML file per name under <data>/shared_prefs, written on Commit.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool Contains(string key);

        ISharedPreferencesEditor Edit();

        bool GetBoolean(string key, bool defValue);

        int GetInt(string key, int defValue);

        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        bool Commit();

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);
    }

    internal sealed class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences
    {
        private readonly string m_file;
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        internal SharedPreferencesImpl(string file)
        {
            m_file = file;
            if (File.Exists(file))
            {
                foreach (XElement lEntry in XDocument.Load(file).Root.Elements())
                {
                    string lName = (string)lEntry.Attribute("name");
                    // Only string, int and boolean entries are read; Android also loads long,
                    // float and string-set entries, which this stub drops.
                    switch (lEntry.Name.LocalName)
                    {
                        case "string":
                            m_values[lName] = lEntry.Value;
                            break;
                        case "int":
                            m_values[lName] = int.Parse((string)lEntry.Attribute("value"), CultureInfo.InvariantCulture);
                            break;
                        case "boolean":
                            m_values[lName] = (string)lEntry.Attribute("value") == "true";
                            break;
                    }
                }
            }
        }

        public bool Contains(string key)
        {
            lock (m_values)
            {
                return m_values.ContainsKey(key);
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public bool GetBoolean(string key, bool defValue)
        {
            return Get(key) is bool lValue ? lValue : defValue;
        }

        public int GetInt(string key, int defValue)
        {
            // A key holding a value of another type gives the default here, where Android throws
            // ClassCastException.
            return Get(key) is int lValue ? lValue : defValue;
        }

        public string GetString(string key, string defValue)
        {
            return Get(key) as string ?? defValue;
        }

        private object Get(string key)
        {
            lock (m_values)
            {
                return m_values.TryGetValue(key, out object lValue) ? lValue : null;
            }
        }

        private bool Apply(Dictionary<string, object> changes)
        {
            lock (m_values)
            {
                foreach (KeyValuePair<string, object> lChange in changes)
                {
                    if (lChange.Value == null)
                    {
                        m_values.Remove(lChange.Key);
                    }
                    else
                    {
                        m_values[lChange.Key] = lChange.Value;
                    }
                }
                XElement lMap = new XElement("map", m_values.OrderBy(v => v.Key).Select(v => ToElement(v.Key, v.Value)));
                Directory.CreateDirectory(Path.GetDirectoryName(m_file));
                new XDocument(lMap).Save(m_file);
                return true;
            }
        }

        private static XElement ToElement(string name, object value)
        {
            switch (value)
            {
                case bool lBool:
                    return new XElement("boolean", new XAttribute("name", name), new XAttribute("value", lBool ? "true" : "false"));
                case int lInt:
                    return new XElement("int", new XAttribute("name", name), new XAttribute("value", lInt.ToString(CultureInfo.InvariantCulture)));
                default:
                    return new XElement("string", new XAttribute("name", name), value.ToString());
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesImpl m_owner;
            private readonly Dictionary<string, object> m_changes = new Dictionary<string, object>();

            internal Editor(SharedPreferencesImpl owner)
            {
                m_owner = owner;
            }

            public bool Commit()
            {
                // The pending changes are kept after Commit, so a second Commit on the same editor
                // applies them again; Android clears them once committed.
                return m_owner.Apply(m_changes);
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                m_changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                m_changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                m_changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                m_changes[key] = null;
                return this;
            }
        }
    }
}
