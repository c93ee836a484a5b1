/*
 * A binding converter that splits text into Spans. The runs between regex matches become plain
 * spans, and each match becomes its own span, coloured only when the parameter is a Color.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace MobileClient.Converters
{
    /// <summary>
    /// Turns message text into formatted text whose web addresses are drawn in the colour given
    /// as the parameter.
    /// </summary>
    public class LinkLabelConverter : IValueConverter
    {
        static readonly Regex LinkRegex = new Regex(@"\b(?:https?://|www\.)\S+", RegexOptions.IgnoreCase);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not strings, null included, give null.
            if (!(value is string text))
                return null;

            var formattedString = new FormattedString();
            int start = 0;
            foreach (Match match in LinkRegex.Matches(text))
            {
                if (match.Index > start)
                    formattedString.Spans.Add(new Span { Text = text.Substring(start, match.Index - start) });
                var link = new Span { Text = match.Value };
                if (parameter is Color color)
                    link.TextColor = color;
                formattedString.Spans.Add(link);
                start = match.Index + match.Length;
            }

            // The text after the last link, or the whole text when there is no link, becomes the
            // final span.
            if (start < text.Length)
                formattedString.Spans.Add(new Span { Text = text.Substring(start) });
            return formattedString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
