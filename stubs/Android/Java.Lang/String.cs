// Stand-in for the Android platform (no Android here): Java.Lang.String, a string as a platform object.

namespace Java.Lang
{
    public sealed class String : Object, ICharSequence
    {
        private readonly string m_value;

        public String(string value)
        {
            m_value = value ?? "";
        }

        public override string ToString()
        {
            return m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is String other && other.m_value == m_value;
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
    }
}
