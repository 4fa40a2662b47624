// Stand-in for the Android platform (no Android here): Android.Views.LayoutInflater. It builds the
// view tree of a layout from its XML file (AppContext.BaseDirectory/Resources/layout/<Name>.xml):
// a simple element name is a framework view (Android.Widget, Android.Views, Android.Webkit), a Java
// name androidx.* or com.google.android.material.* the matching AndroidX or Material class, and a
// full C# name a view class of the app. Each view is made with its (Context, IAttributeSet)
// constructor, reads its own attributes there, and gets layout parameters from its parent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Each Inflate reads and parses the layout XML file from disk again, where Android reads
    /// compiled binary XML from the app package.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly string[] s_frameworkNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        private readonly Context m_context;

        private LayoutInflater(Context context)
        {
            m_context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string lFile = ResourceTable.FileOf(resource);
            if (lFile == null)
            {
                throw new Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            }
            XElement lElement = XDocument.Load(lFile).Root;
            XmlAttributeSet lAttrs = new XmlAttributeSet(lElement);
            View lView = CreateViewTree(lElement);
            if (root == null)
            {
                return lView;
            }
            ViewGroup.LayoutParams lParams = root.GenerateLayoutParams(Dimension(lAttrs, "layout_width"), Dimension(lAttrs, "layout_height"), lAttrs);
            if (attachToRoot)
            {
                root.AddView(lView, lParams);
                return root;
            }
            lView.LayoutParameters = lParams;
            return lView;
        }

        private View CreateViewTree(XElement element)
        {
            View lView = CreateView(element.Name.LocalName, new XmlAttributeSet(element));
            if (lView is ViewGroup lGroup)
            {
                foreach (XElement lChildElement in element.Elements())
                {
                    XmlAttributeSet lChildAttrs = new XmlAttributeSet(lChildElement);
                    View lChild = CreateViewTree(lChildElement);
                    lGroup.AddView(lChild, lGroup.GenerateLayoutParams(Dimension(lChildAttrs, "layout_width"), Dimension(lChildAttrs, "layout_height"), lChildAttrs));
                }
            }
            return lView;
        }

        private View CreateView(string name, IAttributeSet attrs)
        {
            Type lType = ViewType(name);
            ConstructorInfo lWithAttrs = lType.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (lWithAttrs != null)
            {
                return (View)lWithAttrs.Invoke(new object[] { m_context, attrs });
            }
            // Falls back to a (Context) constructor, which never sees the element's attributes;
            // Android requires the (Context, AttributeSet) constructor and fails without it.
            return (View)Activator.CreateInstance(lType, m_context);
        }

        private static Type ViewType(string name)
        {
            lock (s_types)
            {
                if (!s_types.TryGetValue(name, out Type lType))
                {
                    lType = FindViewType(name) ?? throw new InflateException("Error inflating class " + name);
                    s_types[name] = lType;
                }
                return lType;
            }
        }

        private static Type FindViewType(string name)
        {
            Assembly lPlatform = typeof(View).Assembly;
            if (!name.Contains("."))
            {
                return s_frameworkNamespaces.Select(n => lPlatform.GetType(n + name)).FirstOrDefault(t => t != null);
            }
            string lName = name.StartsWith("com.google.android.material.") ? name.Substring("com.".Length) : name;
            Type lFramework = lPlatform.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, lName, StringComparison.OrdinalIgnoreCase));
            if (lFramework != null)
            {
                return lFramework;
            }
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
        }

        // layout_width / layout_height: match_parent, wrap_content or a size in dp or px.
        private int Dimension(IAttributeSet attrs, string name)
        {
            string lValue = attrs.GetAttributeValue(null, name);
            switch (lValue)
            {
                // A missing layout_width or layout_height counts as wrap_content here, where
                // Android throws for it.
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
            }
            float lSize = float.Parse(lValue.TrimEnd('d', 'i', 'p', 'x', 's'), CultureInfo.InvariantCulture);
            return lValue.EndsWith("px") ? (int)lSize : (int)(lSize * m_context.Resources.DisplayMetrics.Density);
        }

        public class InflateException : Java.Lang.RuntimeException
        {
            public InflateException(string message) : base(message)
            {
            }
        }
    }

    // The attributes of one element of a layout file, by local name.
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly XElement m_element;

        internal XmlAttributeSet(XElement element)
        {
            m_element = element;
        }

        public string GetAttributeValue(string namespaceUri, string name)
        {
            return (string)m_element.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
        }

        // A gravity attribute such as "start" or "center_horizontal|top".
        internal static GravityFlags Gravity(string value)
        {
            GravityFlags lGravity = 0;
            foreach (string lPart in (value ?? "").Split('|'))
            {
                string lName = lPart.Trim().Replace("_", "");
                if (lName.Length > 0 && System.Enum.TryParse(lName, true, out GravityFlags lFlag))
                {
                    lGravity |= lFlag;
                }
            }
            return lGravity;
        }
    }
}
