// Stand-in for the Android platform (no Android here): Android.Text and its Method and Style parts.
// Html.FromHtml gives the text of the HTML (tags dropped, line breaks kept, entities decoded); spans
// are taken and not drawn.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Android.Runtime;

namespace Android.Text
{
    /// <summary>
    /// FromHtml ignores its flags, collapses whitespace and turns each br and each closing p, div,
    /// li or h1 to h6 tag into a single line break; SetSpan and AbsoluteSizeSpan keep nothing,
    /// unlike Android.
    /// </summary>
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public interface IEditable : ISpanned
    {
    }

    public class Html : Java.Lang.Object
    {
        public static ISpanned FromHtml(string source)
        {
            return FromHtml(source, FromHtmlOptions.ModeLegacy);
        }

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            string lText = Regex.Replace(source ?? "", @"\s+", " ");
            lText = Regex.Replace(lText, @"<\s*br\s*/?\s*>|<\s*/\s*(p|div|li|h[1-6])\s*>", "\n", RegexOptions.IgnoreCase);
            lText = Regex.Replace(lText, @"<[^>]*>", "");
            return new SpannableStringBuilder(WebUtility.HtmlDecode(lText).Trim());
        }
    }

    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        private readonly string m_text;

        public SpannableStringBuilder(string text)
        {
            m_text = text ?? "";
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, [GeneratedEnum] SpanTypes flags)
        {
        }

        public override string ToString()
        {
            return m_text;
        }
    }

    public class TextUtils : Java.Lang.Object
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            private TruncateAt()
            {
            }

            public static TruncateAt End { get; } = new TruncateAt();
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0x0,
        SeparatorLineBreakParagraph = 0x1,
        ModeCompact = 0x3f,
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0x0,
        ClassText = 0x1,
        ClassNumber = 0x2,
        TextVariationPassword = 0x80,
        NumberFlagDecimal = 0x2000,
        TextFlagCapSentences = 0x4000,
        TextFlagMultiLine = 0x20000,
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject
    {
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }

    public class LinkMovementMethod : ScrollingMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Text.Style
{
    public abstract class MetricAffectingSpan : Java.Lang.Object
    {
    }

    public class AbsoluteSizeSpan : MetricAffectingSpan
    {
        public AbsoluteSizeSpan(int size)
        {
        }
    }
}
