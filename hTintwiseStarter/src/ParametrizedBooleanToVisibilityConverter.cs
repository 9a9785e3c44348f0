using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using velveVex;

namespace hTintwiseStarter
{
	/// <summary>
	/// Convert a boolean into a Visibility value,
	/// taking the optional parameter into account
	/// If the parameter is not specified, 'true' will be converted into Visibility.Visible
	/// If the parameter is specified, its boolean value will be compared with the one passed...
	/// </summary>
	public class ParametrizedBooleanToVisibilityConverter : IValueConverter
	{
    private ILog _Log;

    public ParametrizedBooleanToVisibilityConverter()
    {
      _Log = LogManager.GetLogger(GetType().Name);
    }

		/// <summary>
		/// Convert the boolean value into a Visibility value
		/// </summary>
		public object Convert(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
		{
			Visibility v = Visibility.Collapsed;

      try
      {
				bool b = false;
				if (pValue is bool)
				{
					b = (bool)pValue;
				}
				else if (pValue is bool?)
				{
					bool? nb = (bool?)pValue;
					// A nullable without a value counts as false.
					b = nb.HasValue && nb.Value;
				}

				// Any non-null parameter that converts to false inverts the result, e.g. true with
				// "False" gives Collapsed. A parameter string that is not a boolean throws here
				// and yields Hidden.
				if (pParameter != null && !System.Convert.ToBoolean(pParameter))
				{
					b = !b;
				}

				v = b ? Visibility.Visible : Visibility.Collapsed;
			}
			catch (Exception e)
      {
        _Log.Error("Runtime error", e);
        // Hidden differs from the Collapsed default so a failed conversion still reserves layout
        // space.
        v = Visibility.Hidden;
			}
			return v;
		}

		/// <summary>
		/// Convert the visibility value into a boolean value
		/// </summary>
		public object ConvertBack(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
		{
			bool b = false;
      try
      {
				if (pValue is Visibility)
				{
					// Hidden and Collapsed both map back to false; the parameter inversion is not
					// undone here.
					b = ((Visibility)pValue)==Visibility.Visible;
				}
			}
			catch (Exception e)
      {
        _Log.Error("Runtime error", e);
        b = false;
			}
			return b;
		}
	}
}
