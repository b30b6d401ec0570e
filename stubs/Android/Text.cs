// Stand-in for Mono.Android's Android.Text: Html.FromHtml keeps the plain text, as a TextView shows it.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public static class Html
    {
        // Tags dropped, <br> a line break, entities decoded, runs of spaces and newlines one space (as Android).
        public static ISpanned FromHtml(string source)
        {
            var sb = new StringBuilder();
            foreach (Match m in Regex.Matches(source ?? "", "<([^>]*)>|[^<]+|<"))
            {
                if (m.Groups[1].Success)
                {
                    if (Regex.IsMatch(m.Groups[1].Value, @"^\s*br\b", RegexOptions.IgnoreCase))
                    {
                        sb.Append('\n');
                    }
                    continue;
                }
                foreach (char c in WebUtility.HtmlDecode(m.Value))
                {
                    if (c != ' ' && c != '\n')
                    {
                        sb.Append(c);
                    }
                    else if (sb.Length > 0 && sb[sb.Length - 1] != ' ' && sb[sb.Length - 1] != '\n')
                    {
                        sb.Append(' ');
                    }
                }
            }
            // Only plain text comes back; Android's result also carries style spans for tags such
            // as b, i and a.
            return new Spanned(sb.ToString());
        }
    }

    internal class Spanned : Java.Lang.Object, ISpanned
    {
        readonly string text;

        internal Spanned(string text)
        {
            this.text = text;
        }

        public override string ToString() => text;
    }
}

namespace Android.Text.Style
{
    public class Placeholder
    {
    }
}
