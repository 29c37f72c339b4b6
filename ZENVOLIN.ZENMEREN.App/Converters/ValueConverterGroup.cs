/*
 * Chains converters in list order, with each output becoming the next Convert input; an empty
 * group returns the value unchanged, and ConvertBack is not supported.
 */
using System.Globalization;
using System.Windows.Data;

namespace ZENVOLIN.ZENMEREN.App.Converters;

public class ValueConverterGroup : List<IValueConverter>, IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
