// Stand-in for the Android platform (no Android here): Android.Content.Res.Resources, answered from
// the resource table (values, drawables, styleable attributes) and one fixed phone-sized display.
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// Reads colours and values through ResourceTable, turning the name "Class/entry" into
    /// "class/entry". A colour id, or darker gray, gives a ColorDrawable; other drawables load from
    /// their file; an unknown id throws NotFoundException. Styled attributes are the raw attribute
    /// text from the view's XML.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public Configuration Configuration { get; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Color GetColor(int id)
        {
            return Color.ParseColor(Value(id));
        }

        public Drawable GetDrawable(int id)
        {
            return GetDrawable(id, null);
        }

        /// <summary>
        /// The theme is ignored here; Android applies it to drawables that depend on theme
        /// attributes.
        /// </summary>
        public Drawable GetDrawable(int id, Theme theme)
        {
            if (id == Android.Resource.Color.DarkerGray || ResourceTable.NameOf(id)?.StartsWith("Color/") == true)
            {
                return new ColorDrawable(GetColor(id));
            }
            string lFile = ResourceTable.FileOf(id);
            if (lFile == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return Drawable.FromResourceFile(this, lFile);
        }

        // A colour read as text comes back as Android writes it, "#aarrggbb".
        public string GetString(int id)
        {
            string lName = ResourceTable.NameOf(id);
            string lValue = Value(id);
            if (lName != null && lName.StartsWith("Color/"))
            {
                return "#" + ((uint)Color.ParseColor(lValue).ToArgb()).ToString("x8");
            }
            return lValue;
        }

        private static string Value(int id)
        {
            if (id == Android.Resource.Color.DarkerGray)
            {
                return "#aaa";
            }
            string lName = ResourceTable.NameOf(id);
            string lValue = lName == null ? null : ResourceTable.Value(lName.Substring(0, lName.IndexOf('/')).ToLowerInvariant() + "/" + lName.Substring(lName.IndexOf('/') + 1));
            if (lValue == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return lValue;
        }

        // Context.ObtainStyledAttributes: the styleable's attributes read from the view's XML.
        internal TypedArray ObtainAttributes(IAttributeSet set, int[] attrs)
        {
            return new TypedArray(attrs.Select(a => set?.GetAttributeValue(null, ResourceTable.EntryName(a) ?? "")).ToArray());
        }

        public sealed class Theme : Java.Lang.Object
        {
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class TypedArray : Java.Lang.Object
    {
        private readonly string[] m_values;

        internal TypedArray(string[] values)
        {
            m_values = values;
        }

        public bool HasValue(int index)
        {
            return index >= 0 && index < m_values.Length && m_values[index] != null;
        }

        public float GetFloat(int index, float defValue)
        {
            return HasValue(index) ? ResourceTable.ParseFloat(m_values[index], defValue) : defValue;
        }

        /// <summary>
        /// Empty here; Android returns the array to a pool, after which it must not be used.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        internal int[][] States { get; }

        internal int[] Colors { get; }

        public int DefaultColor
        {
            get { return Colors.Length > 0 ? Colors[Colors.Length - 1] : 0; }
        }

        public static ColorStateList ValueOf(Color color)
        {
            return new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
        }
    }

    // The app's assets: the files copied to AppContext.BaseDirectory/Assets.
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        private static string Folder
        {
            get { return System.IO.Path.Combine(System.AppContext.BaseDirectory, "Assets"); }
        }

        public string[] List(string path)
        {
            string lFolder = System.IO.Path.Combine(Folder, path ?? "");
            if (!Directory.Exists(lFolder))
            {
                return new string[0];
            }
            return Directory.EnumerateFileSystemEntries(lFolder).Select(System.IO.Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal).ToArray();
        }

        public Stream Open(string fileName)
        {
            string lFile = System.IO.Path.Combine(Folder, fileName);
            if (!File.Exists(lFile))
            {
                throw new FileNotFoundException(fileName);
            }
            return File.OpenRead(lFile);
        }
    }
}
