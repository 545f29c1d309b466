using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Converters
{
    /// <summary>
    /// Turns a value into a colour; the ConverterParameter names the kind of value:
    /// "SymptomRank" (ranking 1, 2, 3, 9; -1 none), "MessageCategory" (MemberIdTo; 0 is a
    /// broadcast), "LogSeverity" (A/D/I/W/E/F), "PassFailTestItems" ("pass"/"fail") and
    /// "AssessmentColorCoding" ("ranking;1 if assessed else 0").
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString() ?? string.Empty;

            switch (parameter?.ToString())
            {
                case "SymptomRank":
                    switch (text)
                    {
                        case "1": return Color.SeaGreen;
                        case "2": return Color.DarkOrange;
                        case "3": return Color.Tomato;
                        case "9": return Color.Red;
                        default: return Color.LightBlue;
                    }

                case "MessageCategory":
                    // Personal messages are addressed to a member, broadcasts to none.
                    return int.TryParse(text, out int memberIdTo) && memberIdTo > 0 ? Color.Ivory : Color.AliceBlue;

                case "LogSeverity":
                    switch (text)
                    {
                        case "A": return Color.DarkViolet;
                        case "D": return Color.Gray;
                        case "I": return Color.SteelBlue;
                        case "W": return Color.DarkOrange;
                        case "E": return Color.Red;
                        case "F": return Color.DarkRed;
                        default: return Color.Black;
                    }

                case "PassFailTestItems":
                    switch (text.ToLower())
                    {
                        case "pass": return Color.Green;
                        case "fail": return Color.Red;
                        default: return Color.Black;
                    }

                case "AssessmentColorCoding":
                    var parts = text.Split(';');
                    if (parts.Length > 1 && parts[1] == "1")
                        return Color.LightGray;     // already assessed
                    switch (parts[0])
                    {
                        case "1": return Color.PaleGreen;   // normal
                        case "2": return Color.Moccasin;
                        case "3": return Color.LightSalmon;
                        case "9": return Color.LightPink;   // emergency
                        default: return Color.White;
                    }
            }
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
