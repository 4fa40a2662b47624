// Stand-in for the Android platform (no Android here): namespaces the app imports without using a
// type from them. A namespace is only seen through a type in it, so each holds one (internal) type.

namespace Android.Net.Wifi
{
    internal sealed class NamespaceMarker
    {
    }
}

namespace Android.Print
{
    internal sealed class NamespaceMarker
    {
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    internal sealed class NamespaceMarker
    {
    }
}

namespace Android.Gms.Common.Apis
{
    internal sealed class NamespaceMarker
    {
    }
}

namespace AndroidX.AppCompat.Content
{
    internal sealed class NamespaceMarker
    {
    }
}

namespace AndroidX.AppCompat.Graphics.Drawable
{
    internal sealed class NamespaceMarker
    {
    }
}

namespace Java.Net
{
    internal sealed class NamespaceMarker
    {
    }
}

namespace Java.Text
{
    internal sealed class NamespaceMarker
    {
    }
}
