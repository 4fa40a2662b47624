// Stand-in for the AndroidX Core library of the Android platform (no Android here): FileProvider,
// ResourcesCompat and GravityCompat.
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
    public class FileProvider : ContentProvider
    {
        // content://<authority>/<path of the file>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + "/" + file.AbsolutePath.TrimStart('/'));
        }
    }
}

namespace AndroidX.Core.Content.Resources
{
    public sealed class ResourcesCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme)
        {
            return res.GetDrawable(id, theme);
        }
    }
}

namespace AndroidX.Core.View
{
    public class GravityCompat : Java.Lang.Object
    {
        public const int Start = 0x800003;
    }
}
