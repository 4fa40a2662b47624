// Stand-in for the Android platform (no Android here): Android.Net.Uri, a parsed URI string.
namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString);
        }

        private sealed class StringUri : Uri
        {
            private readonly string m_text;

            internal StringUri(string text)
            {
                m_text = text;
            }

            public override string ToString()
            {
                return m_text;
            }
        }
    }
}
