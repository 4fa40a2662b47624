// Stand-in for the Android platform (no Android here): Java.Util.IEnumeration.
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Util
{
    public interface IEnumeration : IJavaObject
    {
        bool HasMoreElements { get; }

        Java.Lang.Object NextElement();
    }

    internal sealed class Enumeration : Java.Lang.Object, IEnumeration
    {
        private readonly Queue<Java.Lang.Object> m_items;

        internal Enumeration(IEnumerable<Java.Lang.Object> items)
        {
            m_items = new Queue<Java.Lang.Object>(items);
        }

        public bool HasMoreElements
        {
            get { return m_items.Count > 0; }
        }

        /// <summary>
        /// Past the end this throws InvalidOperationException, where Java throws
        /// NoSuchElementException.
        /// </summary>
        public Java.Lang.Object NextElement()
        {
            return m_items.Dequeue();
        }
    }
}
