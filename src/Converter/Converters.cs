using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using Welritec.SCMS.Apps.Model;

namespace Welritec.SCMS.Apps.Converter
{
    /// <summary>
    /// Converters run one way only, from the bound value to the view.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// True for a non-empty string.
    /// </summary>
    public class StringToBooleanConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !string.IsNullOrEmpty(value as string);
    }

    public class BytesToImageConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is byte[] bytes && bytes.Length > 0 ? ImageSource.FromStream(() => new MemoryStream(bytes)) : null;
    }

    public class IntToGenderConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Gender gender && gender != Gender.Unknown ? (gender == Gender.Male ? "مرد" : "عورت") : "";
    }

    /// <summary>
    /// True for a party member, which shows the member star.
    /// </summary>
    public class PartyAffiliationMemberConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is PartyAffiliationLevels level && level == PartyAffiliationLevels.Member;
    }

    /// <summary>
    /// True when the enum value's name is the parameter.
    /// </summary>
    public class EnumToBooleanConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value != null && value.ToString() == parameter?.ToString();
    }

    /// <summary>
    /// Colours a party frame when the voter's affiliation is the frame's own ("1" Pro, "3" Against).
    /// </summary>
    public class PartyAffiliationToColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || System.Convert.ToInt32(value).ToString() != parameter?.ToString())
                return Color.White;
            return (PartyAffiliations)value == PartyAffiliations.Pro ? Color.FromHex("#209c5d") : Color.FromHex("#e53935");
        }
    }
}
