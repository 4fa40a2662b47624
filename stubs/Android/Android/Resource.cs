// Stand-in for the Android platform (no Android here): Android.Resource, the framework resource ids
// the app uses, with the values of the real framework (framework-res.apk).
namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ProgressBarStyleHorizontal = 0x01010078;
            public const int StateEnabled = 0x0101009e;
            public const int StateChecked = 0x010100a0;
            public const int StatePressed = 0x010100a7;
            public const int StateActivated = 0x010102fe;
        }

        public sealed class Color
        {
            public const int DarkerGray = 0x01060000;
        }

        public sealed class Id
        {
            public const int Background = 0x01020000;
            public const int Content = 0x01020002;
            public const int Progress = 0x0102000d;
            public const int SecondaryProgress = 0x0102000f;
            public const int Home = 0x0102002c;
        }
    }
}
