/*
 * Turns a bound value into a WPF Visibility: a non-empty string shows the element and anything
 * else collapses it, while conversion back always returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using velveVex;

namespace hTintwiseStarter
{
  /// <summary>
  /// Проверить строку на пустое значение
  /// </summary>
  public class UCTitleVisibilityConverter : IValueConverter
  {
    private ILog _Log;

    public UCTitleVisibilityConverter()
    {
      _Log = LogManager.GetLogger(GetType().Name);
    }

    /// <summary>
    /// Convert the string value into a Visibility value
    /// </summary>
    public object Convert(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
    {
      Visibility v = Visibility.Collapsed;

      try
      {
        String s = "";
        // Non-string values, including null, keep the empty default, so an int 5 yields Collapsed.
        if (pValue is String)
        {
          s = (String)pValue;
        }
        v = String.IsNullOrEmpty(s) ? Visibility.Collapsed : Visibility.Visible;
      }
      catch (Exception e)
      {
        _Log.Error("Runtime error", e);
        // On error the element is Hidden, which keeps its layout space, unlike the Collapsed
        // result for empty input.
        v = Visibility.Hidden;
      }
      return v;
    }

    /// <summary>
    /// Not used
    /// </summary>
    public object ConvertBack(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
    {
      return null;
    }
  }
}
