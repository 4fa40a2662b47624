// Stand-in for the Android platform (no Android here): the resource table. Ids and names come from
// the app's generated Resource classes (found by reflection, nested Id, Layout, Menu, ... classes);
// the files are the app's resources copied to AppContext.BaseDirectory/Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    internal static class ResourceTable
    {
        // aapt's resource type names and the nested class names of the generated Resource class.
        private static readonly Dictionary<string, string> s_classOfType = new Dictionary<string, string>
        {
            { "anim", "Animation" }, { "attr", "Attribute" }, { "color", "Color" }, { "drawable", "Drawable" },
            { "id", "Id" }, { "layout", "Layout" }, { "menu", "Menu" }, { "string", "String" }, { "style", "Style" },
            { "xml", "Xml" }, { "dimen", "Dimension" },
        };

        private static readonly object s_lock = new object();
        private static Dictionary<string, int> s_ids;
        private static Dictionary<int, string> s_names;
        private static Dictionary<string, string> s_values;

        internal static string ResourcesFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        // "Layout/LoginFormConstraint" for an id of the app, "android:Id/Home" for a framework id.
        internal static string NameOf(int id)
        {
            Load();
            return s_names.TryGetValue(id, out string lName) ? lName : null;
        }

        internal static string EntryName(int id)
        {
            string lName = NameOf(id);
            return lName?.Substring(lName.IndexOf('/') + 1);
        }

        internal static int IdOf(string className, string name)
        {
            Load();
            return s_ids.TryGetValue(className + "/" + name, out int lId) ? lId : 0;
        }

        // An attribute value as written in XML: "@+id/x", "@id/x", "@android:id/home", "@string/x" ...
        // gives the id; plain text gives 0.
        internal static int IdOfReference(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
            {
                return 0;
            }
            string lText = reference.TrimStart('@', '+');
            bool lFramework = lText.StartsWith("android:");
            if (lFramework)
            {
                lText = lText.Substring("android:".Length);
            }
            int lSlash = lText.IndexOf('/');
            if (lSlash < 0 || !s_classOfType.TryGetValue(lText.Substring(0, lSlash), out string lClass))
            {
                return 0;
            }
            string lName = lText.Substring(lSlash + 1);
            if (lFramework)
            {
                lClass = "android:" + lClass;
                // Framework names are matched in their generated form: each underscore-separated
                // part is capitalised and the parts are joined, so "home" gives "android:Id/Home"
                // and "list_item" gives "ListItem".
                lName = string.Concat(lName.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
            }
            return IdOf(lClass, lName);
        }

        // A value from Resources/values/*.xml ("string/app_name", "color/x"), references followed.
        internal static string Value(string typeAndName)
        {
            Load();
            for (int lDepth = 0; lDepth < 10 && typeAndName != null; lDepth++)
            {
                if (!s_values.TryGetValue(typeAndName, out string lValue))
                {
                    return null;
                }
                if (!lValue.StartsWith("@"))
                {
                    return lValue;
                }
                typeAndName = lValue.TrimStart('@', '+');
            }
            return null;
        }

        // Text of an XML attribute: a @string or @color reference gives its value, other text is itself.
        internal static string Text(string attributeValue)
        {
            if (attributeValue != null && (attributeValue.StartsWith("@string/") || attributeValue.StartsWith("@color/")))
            {
                return Value(attributeValue.Substring(1)) ?? attributeValue;
            }
            return attributeValue;
        }

        // The file of a resource by its id, e.g. Resources/layout/LoginFormConstraint.xml.
        internal static string FileOf(int id)
        {
            string lName = NameOf(id);
            if (lName == null)
            {
                return null;
            }
            string lClass = lName.Substring(0, lName.IndexOf('/'));
            string lEntry = lName.Substring(lName.IndexOf('/') + 1);
            string lType = s_classOfType.FirstOrDefault(p => p.Value == lClass).Key;
            return lType == null ? null : FileOf(lType, lEntry);
        }

        internal static string FileOf(string type, string entry)
        {
            string lFolder = Path.Combine(ResourcesFolder, type);
            if (!Directory.Exists(lFolder))
            {
                return null;
            }
            return Directory.EnumerateFiles(lFolder).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), entry, StringComparison.OrdinalIgnoreCase));
        }

        private static void Load()
        {
            lock (s_lock)
            {
                if (s_ids != null)
                {
                    return;
                }
                Dictionary<string, int> lIds = new Dictionary<string, int>();
                Dictionary<int, string> lNames = new Dictionary<int, string>();
                foreach (Type lResource in AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).Where(t => t.Name == "Resource" && !t.IsNested))
                {
                    string lPrefix = lResource == typeof(Android.Resource) ? "android:" : "";
                    foreach (Type lClass in lResource.GetNestedTypes())
                    {
                        foreach (FieldInfo lField in lClass.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            string lName = lPrefix + lClass.Name + "/" + lField.Name;
                            int lValue = (int)lField.GetValue(null);
                            lIds[lName] = lValue;
                            if (!lNames.ContainsKey(lValue) || lClass.Name != "Styleable")
                            {
                                lNames[lValue] = lName;
                            }
                        }
                    }
                }
                s_values = LoadValues();
                s_names = lNames;
                s_ids = lIds;
            }
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        private static Dictionary<string, string> LoadValues()
        {
            Dictionary<string, string> lValues = new Dictionary<string, string>();
            string lFolder = Path.Combine(ResourcesFolder, "values");
            if (Directory.Exists(lFolder))
            {
                foreach (string lFile in Directory.EnumerateFiles(lFolder, "*.xml"))
                {
                    foreach (XElement lEntry in XDocument.Load(lFile).Root.Elements())
                    {
                        string lName = (string)lEntry.Attribute("name");
                        if (lName != null && lEntry.Name.LocalName != "style")
                        {
                            lValues[lEntry.Name.LocalName + "/" + lName] = lEntry.Value.Trim();
                        }
                    }
                }
            }
            return lValues;
        }

        internal static float ParseFloat(string text, float defaultValue)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float lValue) ? lValue : defaultValue;
        }
    }
}
