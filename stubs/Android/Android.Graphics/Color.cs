// Stand-in for the Android platform (no Android here): Android.Graphics.Color, an ARGB value.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int m_argb;

        public Color(int argb)
        {
            m_argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            m_argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public byte A
        {
            get { return (byte)(m_argb >> 24); }
        }

        public byte R
        {
            get { return (byte)(m_argb >> 16); }
        }

        public byte G
        {
            get { return (byte)(m_argb >> 8); }
        }

        public byte B
        {
            get { return (byte)m_argb; }
        }

        public static Color Black { get; } = new Color(unchecked((int)0xff000000));

        public static Color Blue { get; } = new Color(unchecked((int)0xff0000ff));

        public static Color DarkGray { get; } = new Color(unchecked((int)0xff444444));

        public static Color Gray { get; } = new Color(unchecked((int)0xff888888));

        public static Color LightGray { get; } = new Color(unchecked((int)0xffcccccc));

        public static Color Red { get; } = new Color(unchecked((int)0xffff0000));

        public static Color Transparent { get; } = new Color(0);

        public static Color White { get; } = new Color(unchecked((int)0xffffffff));

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(red, green, blue);
        }

        // "#RRGGBB", "#AARRGGBB" or a colour name, as Android reads them; the resource forms "#RGB"
        // and "#ARGB" are read too.
        public static Color ParseColor(string colorString)
        {
            // Surrounding spaces are trimmed and null is read as empty here; Android neither trims
            // nor accepts null.
            string lText = (colorString ?? "").Trim();
            if (lText.StartsWith("#") && uint.TryParse(lText.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint lValue))
            {
                switch (lText.Length - 1)
                {
                    case 3:
                    case 4:
                        string lLong = "";
                        foreach (char lDigit in lText.Substring(1))
                        {
                            lLong += new string(lDigit, 2);
                        }
                        return ParseColor("#" + lLong);
                    case 6:
                        return new Color(unchecked((int)(0xff000000 | lValue)));
                    case 8:
                        return new Color(unchecked((int)lValue));
                }
            }
            // Only these names are known; other names Android accepts, such as cyan, magenta or
            // yellow, end in the exception below.
            switch (lText.ToLowerInvariant())
            {
                case "black": return Black;
                case "white": return White;
                case "red": return Red;
                case "blue": return Blue;
                case "green": return Rgb(0, 0xff, 0);
                case "gray":
                case "grey": return Gray;
                case "lightgray":
                case "lightgrey": return LightGray;
                case "darkgray":
                case "darkgrey": return DarkGray;
                case "transparent": return Transparent;
            }
            // Under Xamarin on Android a bad string raises Java.Lang.IllegalArgumentException
            // rather than System.ArgumentException.
            throw new ArgumentException("Unknown color");
        }

        public int ToArgb()
        {
            return m_argb;
        }

        public static implicit operator int(Color color)
        {
            return color.m_argb;
        }

        public override string ToString()
        {
            return "#" + ((uint)m_argb).ToString("x8");
        }
    }
}
