// Stand-in for the Android platform (no Android here): Bitmap and BitmapFactory. Nothing is drawn,
// so a bitmap is only its size (and the name of the file it came from, which the host shows); decoding
// reads the size from a PNG, GIF or JPEG file's header.
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public int Density { get; set; }

        internal string Name { get; set; }

        // No pixels are held, so there is nothing to free.
        public void Recycle()
        {
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(dstWidth, dstHeight) { Name = src.Name };
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        // Null when the file is missing or not an image; with InJustDecodeBounds only the size is set.
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            int[] lSize = File.Exists(pathName) ? ImageSize(pathName) : null;
            // A missing or unreadable file leaves OutWidth and OutHeight untouched here, while
            // Android sets them to -1.
            if (lSize == null)
            {
                return null;
            }
            // The size is divided by the exact sample size here, while Android's decoder may round
            // the sample size down to a power of two.
            int lSample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
            if (opts != null)
            {
                opts.OutWidth = lSize[0] / lSample;
                opts.OutHeight = lSize[1] / lSample;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }
            return new Bitmap(lSize[0] / lSample, lSize[1] / lSample) { Name = System.IO.Path.GetFileNameWithoutExtension(pathName) };
        }

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts)
        {
            return Task.Run(() => DecodeFile(pathName, opts));
        }

        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            // The resources and density are ignored, so no density scaling is applied as Android
            // would apply it.
            return DecodeFile(ResourceTable.FileOf(id), opts);
        }

        private static int[] ImageSize(string path)
        {
            using (BinaryReader lReader = new BinaryReader(File.OpenRead(path)))
            {
                byte[] lHead = lReader.ReadBytes(26);
                if (lHead.Length >= 24 && lHead[0] == 0x89 && lHead[1] == 'P' && lHead[2] == 'N' && lHead[3] == 'G')
                {
                    return new[] { BigEndian(lHead, 16), BigEndian(lHead, 20) };
                }
                if (lHead.Length >= 10 && lHead[0] == 'G' && lHead[1] == 'I' && lHead[2] == 'F')
                {
                    return new[] { lHead[6] | lHead[7] << 8, lHead[8] | lHead[9] << 8 };
                }
                if (lHead.Length >= 2 && lHead[0] == 0xff && lHead[1] == 0xd8)
                {
                    return JpegSize(lReader);
                }
                // Other formats such as WebP or BMP give null here, though Android decodes them.
                return null;
            }
        }

        // Walks the JPEG segments to the first start-of-frame marker, which holds the size.
        private static int[] JpegSize(BinaryReader reader)
        {
            Stream lStream = reader.BaseStream;
            lStream.Position = 2;
            while (lStream.Position + 9 < lStream.Length)
            {
                if (reader.ReadByte() != 0xff)
                {
                    return null;
                }
                byte lMarker = reader.ReadByte();
                int lLength = reader.ReadByte() << 8 | reader.ReadByte();
                if (lMarker >= 0xc0 && lMarker <= 0xcf && lMarker != 0xc4 && lMarker != 0xc8 && lMarker != 0xcc)
                {
                    reader.ReadByte();
                    int lHeight = reader.ReadByte() << 8 | reader.ReadByte();
                    int lWidth = reader.ReadByte() << 8 | reader.ReadByte();
                    return new[] { lWidth, lHeight };
                }
                lStream.Position += lLength - 2;
            }
            return null;
        }

        private static int BigEndian(byte[] bytes, int offset)
        {
            return bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }
    }
}
