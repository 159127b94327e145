/*
 * A WPF multi-value converter that yields true only when its first two bound values are both true.
 * It works in one direction only.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace TaldeFen.utils
{
  internal class TwoBooleansConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType,
      object parameter, System.Globalization.CultureInfo culture)
    {
      // Values after the second are ignored. A value that is not a bool makes the cast throw.
      return (bool) values[0] && (bool) values[1];
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
      System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
