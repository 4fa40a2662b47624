// Stand-in for the Android platform (no Android here): drawables. Nothing is drawn: a drawable keeps
// what it is given. A drawable resource is read by its file: an image is a BitmapDrawable, an XML
// <layer-list> a LayerDrawable, <selector> a StateListDrawable, <shape> a GradientDrawable.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public static Drawable CreateFromPath(string pathName)
        {
            Bitmap lBitmap = BitmapFactory.DecodeFile(pathName);
            return lBitmap == null ? null : new BitmapDrawable(lBitmap);
        }

        public Drawable Mutate()
        {
            return this;
        }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }

        public void ClearColorFilter()
        {
        }

        public void SetTint(int tintColor)
        {
        }

        internal static Drawable FromResourceFile(Resources resources, string file)
        {
            if (!file.EndsWith(".xml"))
            {
                return new BitmapDrawable(resources, BitmapFactory.DecodeFile(file));
            }
            return FromXml(resources, XDocument.Load(file).Root);
        }

        private static Drawable FromXml(Resources resources, XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "layer-list":
                    // An item that names its drawable by attribute rather than by a child element
                    // gives an empty ColorDrawable here, where Android loads the named drawable.
                    return new LayerDrawable(element.Elements().Select(i => i.Elements().Any() ? FromXml(resources, i.Elements().First()) : new ColorDrawable()).ToArray());
                case "selector":
                    // The items are not read, so the list has no states; Android adds one state
                    // per item.
                    return new StateListDrawable();
                case "shape":
                    return new GradientDrawable();
                default:
                    // Any other root tag becomes an empty ColorDrawable, where Android inflates
                    // the matching drawable or throws for a tag it does not know.
                    return new ColorDrawable();
            }
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
        }

        public void SetColor(int argb)
        {
        }

        public void SetCornerRadii(float[] radii)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }

        public void SetShape(ShapeType shape)
        {
        }

        public void SetStroke(int width, Color color)
        {
        }

        public enum Orientation
        {
            TopBottom = 0,
            TrBl = 1,
            RightLeft = 2,
            BrTl = 3,
            BottomTop = 4,
            BlTr = 5,
            LeftRight = 6,
            TlBr = 7,
        }
    }

    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] m_layers;

        public LayerDrawable(Drawable[] layers)
        {
            m_layers = layers;
        }

        public Drawable GetDrawable(int index)
        {
            return m_layers[index];
        }
    }

    public class StateListDrawable : Drawable
    {
        private readonly List<KeyValuePair<int[], Drawable>> m_states = new List<KeyValuePair<int[], Drawable>>();

        public void AddState(int[] stateSet, Drawable drawable)
        {
            m_states.Add(new KeyValuePair<int[], Drawable>(stateSet, drawable));
        }
    }

    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1,
        Line = 2,
        Ring = 3,
    }
}
