// Stand-in for the AndroidX Core library of the Android platform (no Android here): ComponentActivity.
using Android.App;

namespace AndroidX.Core.App
{
    public class ComponentActivity : Activity
    {
    }
}
