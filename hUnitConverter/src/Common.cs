using System;
using System.Globalization;

namespace hUnitConverter
{
	/// <summary>
	/// Containing common functions.
	/// </summary>
	public static class Common
	{
		#region RoundAtNearest()
		/// <summary>
		/// Round a value at the nearest round value.
		/// </summary>
		/// <param name="pValue">The value to round.</param>
		/// <param name="pRoundTo">The round to value (the value to nearest).</param>
		/// <returns>
		/// The value rounded at nearest round to value.
		/// </returns>
		/// <remarks>
		/// Developper can pass 0 to <paramref name="pRoundTo"/> to simulate an absence of rounding or rounding at infinity.
		/// </remarks>
		public static double RoundAtNearest(double pValue, double pRoundTo)
		{
			// Zero skips rounding altogether, so the division below never runs with a zero step.
			double result = 0;

			if (pRoundTo == 0)
			{
				result = pValue;
			}
			else
			{
				// Nearest multiple at or above the value, e.g. 7.3 with step 0.5 gives
				// ceiling(14.6) * 0.5 = 7.5.
				double lTemp1 = Math.Ceiling(pValue / pRoundTo) * pRoundTo;
				// Already on a multiple, so the value is returned unchanged.
				if (lTemp1 == pValue)
					result = pValue;
				else
				{
					double lTemp2 = Math.Floor(pValue / pRoundTo) * pRoundTo;
					double lAbsDiff1 = Math.Abs(lTemp1 - pValue);
					double lAbsDiff2 = Math.Abs(pValue - lTemp2);
					// On a tie the upper multiple wins, e.g. 7.25 with step 0.5 gives 7.5 rather
					// than 7.0.
					if (lAbsDiff1 > lAbsDiff2)
						result = lTemp2;
					else
						result = lTemp1;
				}
			}
			return result;
		}
		#endregion RoundAtNearest()

		#region RoundAtNearestDown()
		/// <summary>
		/// Round a value at the nearest round value but only to down.
		/// </summary>
		/// <param name="pValue">The value to round.</param>
		/// <param name="pRoundTo">The round to value (the value to nearest by going down).</param>
		/// <returns>
		/// The value rounded at nearest round to value, but only by going down.
		/// </returns>
		/// <remarks>
		/// Developper can pass 0 to <paramref name="pRoundTo"/> to simulate an absence of rounding or rounding at infinity.
		/// </remarks>
		public static double RoundAtNearestDown(double pValue, double pRoundTo)
		{
			double result = 0;

			if (pRoundTo == 0)
			{
				result = pValue;
			}
			else
			{
				// Floor goes toward negative infinity, so -7.3 with step 0.5 gives -7.5, not -7.0.
				result = Math.Floor(pValue / pRoundTo) * pRoundTo;
			}
			return result;
		}
		#endregion RoundAtNearestDown()

		#region PointNFI
		private static NumberFormatInfo _PointNFI;
		/// <summary>
		/// Gets the NumberFormatInfo to use for all typecast between string and decimals.
		/// </summary>
		/// <value>
		/// The NumberFormatInfo to use for all typecast between string and decimals.
		/// </value>
		public static NumberFormatInfo PointNFI
		{
			get
			{
				// Created on first use and then reused; only the decimal separator differs from
				// the defaults.
				if (_PointNFI == null)
				{
					_PointNFI = new NumberFormatInfo();
					_PointNFI.NumberDecimalSeparator = ".";
				}
				return _PointNFI;
			}
		}
		#endregion PointNFI

		#region PadForViewDigits
		/// <summary>
		/// Apply digits (0) padding to the far right of a non integer number.
		/// </summary>
		/// <param name="pNumber">The number to work upon.</param>
		/// <param name="pMinDigits">The minimum number of digits to.</param>
		/// <param name="pMaxDigits">The maximum.</param>
		/// <param name="pDecimalSeparator">The decimal separator.</param>
		/// <returns>
		/// The padded number.
		/// </returns>
		public static string PadForViewDigits(string pNumber, int pMinDigits, int pMaxDigits, string pDecimalSeparator)
		{
			string result = pNumber.Trim();
			// The test uses the untrimmed input while the positions below are taken on the
			// trimmed result, so surrounding spaces do not shift the cut.
			if (pNumber != "")
			{
				int lDecimalPos = result.IndexOf(pDecimalSeparator);
				if (lDecimalPos >= 0)
				{
					int lNumberLen = result.Length;
					// Digits after the separator, e.g. "3.14159" with "." gives 7 - 1 - 1 = 5.
					int lDecimalLen = result.Length - lDecimalPos - pDecimalSeparator.Length;
					if (lDecimalLen > pMaxDigits)
					{
						// Truncates without rounding, e.g. "3.14159" with max 3 gives "3.141".
						result = result.Substring(0, lNumberLen - (lDecimalLen - pMaxDigits));
					}
					if (lDecimalLen < pMinDigits)
					{
						// Zeros are added only when the decimal part is shorter than the minimum,
						// e.g. "3.1" with min 3 gives "3.100".
						result += "".PadRight(pMinDigits - lDecimalLen, '0');
						lDecimalLen = pMinDigits;
					}
				}
				else
				{
					// A number with no separator gets one only when a minimum is asked for, e.g.
					// "3" with min 2 gives "3.00"; the maximum is never applied here.
					if (pMinDigits > 0)
					{
						result += pDecimalSeparator + "".PadRight(pMinDigits, '0');
					}
				}
			}
			return result;
		}
		#endregion PadForViewDigits
	}
}
