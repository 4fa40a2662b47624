// Stand-in for the Android platform (no Android here): Java.Interop's ExportAttribute and IJavaPeerable.
using System;

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public interface IJavaPeerable : IDisposable
    {
    }
}
