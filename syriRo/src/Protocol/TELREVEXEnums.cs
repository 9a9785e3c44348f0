/*
 * Holds the dispenser's shared defaults and limits, plus static helpers that convert between
 * units. The conversions cover grams and integer device or board weights, speed percentages, rpm
 * and steps, integers and bool bit arrays, four-character hex strings and integers, and flag
 * numbers and byte/bit positions in byte arrays. Several defaults are mutable static fields rather
 * than constants. The speed and weight conversions read them at call time, so changing
 * MaxSpeedRpm, MaxAvailableSpeedPerc or DeviceWeightFactor changes every later result.
 * ByteArrayFlagExtensions only forwards to ByteBitFlagConversion, so flags can be read and written
 * on a byte array directly.
 */
using System;
using System.Linq;

namespace syriRo.Protocol
{
    #region TELREVEXDefault

    /// <summary>
    /// Every member is static; the non-const ones can be reassigned at run time, and the change is
    /// seen by every caller.
    /// </summary>
    public static class TELREVEXDefault
    {
        /// <summary>
        /// Full-scale speed used by every percent/rpm conversion below; because it is a mutable
        /// static, changing it rescales all of them.
        /// </summary>
        public static int MaxSpeedRpm = 500;

        /// <summary>
        /// Upper speed limit as a percent of MaxSpeedRpm; the reduced-percent conversions and
        /// ValidateRpmValue depend on it.
        /// </summary>
        public static double MaxAvailableSpeedPerc = 100.0;
        public static int MaxAvailableSpeedRpm
        {
            get
            {
                // Recomputed on each read, so it follows later changes to either field: 100% of
                // 500 gives 500, and 80% would give 400.
                return GetSpeedRpmFromPerc(MaxAvailableSpeedPerc);
            }
        }

        public const int AgitationTimeOnMSec = 60000;
        /// <summary>
        /// Both agitation times share one unit, so the off period is 120 times the on period.
        /// </summary>
        public const int AgitationTimeOffMSec = 7200000;
        public const int MaxExtOutCountPerBoard = 10;
        public const int MaxAgitationGroupsPerBoard = 3;

        public const int AccelerationRamp = 800;
        public const int DecelerationRamp = 2500;
        public const int StartStopSpeedRpm = 50;

        public const int BoostTimeDsec = 10;
        /// <summary>
        /// Used by GetSpeedStepsOnSec2FromPerc to turn revolutions into steps.
        /// </summary>
        public const int StepsPerPumpRound = 400;

        public const byte PumpMotorPowerInDispenseModePerc = 48;
        public const byte PumpMotorPowerInBoostModePerc = 77;

        #region Local conversions
        /// <summary>
        /// Multiplies by DeviceWeightFactor and rounds with Math.Round's default to-even rule, e.g.
        /// 1.2346 g becomes 1234.6 and then 1235; ConvertTELREVEXDeviceWeightToGrams is the
        /// inverse.
        /// </summary>
        public static int ConvertGramsToTELREVEXDeviceWeight(double pWeightG)
        {
            try
            {
                return (int)Math.Round((pWeightG * DeviceWeightFactor), 0);
            }
            catch
            {
                throw;
            }
        }

        public static double ConvertTELREVEXDeviceWeightToGrams(int pTelrevexDeviceWeight)
        {
            try
            {
                // The double casts avoid integer division; five decimals are kept, e.g. 1235
                // becomes 1.235 with the factor at 1000.
                return Math.Round((Double)pTelrevexDeviceWeight / (Double)DeviceWeightFactor, 5);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Zero or negative input gives 0. A positive percent that would round to 0 is raised to 1,
        /// so a positive request never yields 0 rpm: 0.05% of 500 is 0.25, which rounds to 0 and
        /// returns 1.
        /// </summary>
        public static Int16 GetSpeedRpmFromPerc(double pSpeedPerc)
        {
            if (pSpeedPerc > 0)
            {
                // The rounded rpm is cast to Int16; with MaxSpeedRpm 500, 100% gives 500.
                Int16 myValue = (Int16)Math.Round(TELREVEXDefault.MaxSpeedRpm * pSpeedPerc / 100.0);
                if (myValue == 0)
                    myValue = 1;

                return myValue;
            }

            return 0;
        }

        /// <summary>
        /// Inverse of GetSpeedRpmFromPerc without rounding: 250 rpm with MaxSpeedRpm 500 gives
        /// 50.0; zero or negative rpm gives 0.
        /// </summary>
        public static double GetSpeedPercFromRpm(int pSpeedRpm)
        {
            if (pSpeedRpm > 0)
            {
                Double myValue = 100.0 * pSpeedRpm / TELREVEXDefault.MaxSpeedRpm;

                if (myValue == 0)
                    myValue = 1;

                return myValue;
            }

            return 0;
        }

        /// <summary>
        /// Rescales a percent of full speed to a percent of MaxAvailableSpeedPerc: with that limit
        /// at 80, 40 becomes 50. Non-positive input returns 0.
        /// </summary>
        public static double GetReducedSpeedPercFromSpeedPerc(double pSpeedPerc)
        {
            if (pSpeedPerc > 0)
            {
                return pSpeedPerc * 100.0 / MaxAvailableSpeedPerc;
            }

            return 0;
        }

        /// <summary>
        /// Reverse of the previous mapping: 50 with MaxAvailableSpeedPerc at 80 gives 40;
        /// non-positive input returns 0.
        /// </summary>
        public static double GetSpeedPercFromReducedSpeedPercValue(double pValue)
        {
            if (pValue > 0)
            {
                return pValue * MaxAvailableSpeedPerc / 100.0;
            }

            return 0;
        }

        /// <summary>
        /// Converte la percentuale di velocità pmax in step/sec2.
        /// </summary>
        /// <param name="pSpeedPerc"></param>
        /// <returns></returns>
        public static double GetSpeedStepsOnSec2FromPerc(double pSpeedPerc)                                                                  
        {
            try
            {
                // Percent to rpm, times StepsPerPumpRound, divided by 60: 50% gives 250 rpm,
                // 100000 steps per minute, about 1666.67.
                return (pSpeedPerc * TELREVEXDefault.MaxSpeedRpm / 100.0) * TELREVEXDefault.StepsPerPumpRound / 60.0;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Canister weight conversion

        /// <summary>
        /// This overload always rounds to nearest, never upward.
        /// </summary>
        public static int ConvertGToBoardWeight(double pWeightG, Int32 pScaleDigits)
        {
            return ConvertGToBoardWeight(pWeightG, pScaleDigits, false);
        }

        public static int ConvertGToBoardWeight(double pWeightG, Int32 pScaleDigits, bool pTruncate)
        {
            try
            {
                // Exact scaled value in decimal, used only to check whether the rounded integer
                // fell below it. The double-to-decimal cast throws OverflowException for NaN,
                // infinity or out-of-range values, and the catch rethrows it.
                decimal myTemp = (decimal)pWeightG * (decimal)Math.Pow(10, pScaleDigits);
                int myWeight = (int)Math.Round(pWeightG * Math.Pow(10, pScaleDigits));

                // With pTruncate set, a value that was rounded down is raised by one, so the
                // result never falls below the exact weight. For example, 12.341 g with 2 digits
                // is 1234.1, which rounds to 1234 and becomes 1235.
                if (pTruncate && (myWeight < myTemp))
                    myWeight++;

                return myWeight;
            }
            catch
            {
                throw;
            }
        }

        public static double ConvertBoardWeightToG(int pScaleWeight, Int32 pScaledigits)
        {
            try
            {
                // Divides by 10 to the pScaledigits power, e.g. 12345 with 2 digits gives 123.45.
                return pScaleWeight / Math.Pow(10, pScaledigits);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Calibration

        public static Double DefaultVolumetricCalibration = 576.05345776088;

        #endregion Calibration

        /// <summary>
        /// Device weight factor.
        /// 
        /// Weight to TELREVEX Device weight.
        /// </summary>
        public static int DeviceWeightFactor = 1000;

        #region Values conversions

        /// <summary>
        /// Makes perc beetwin 0 and 100
        /// </summary>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public static double ValidatePercValue(double pValue)
        {
            // Clamps into 0..100: 130 gives 100 and -5 gives 0.
            return Math.Max(Math.Min(pValue, 100.0), 0);
        }

        /// <summary>
        /// Makes rpm beetwin 0 and MaxSpeedRpm
        /// </summary>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public static int ValidateRpmValue(int pValue)
        {
            // The upper bound is MaxAvailableSpeedRpm, so lowering MaxAvailableSpeedPerc to 80
            // clamps 450 down to 400.
            return Math.Max(Math.Min(pValue, MaxAvailableSpeedRpm), 0);
        }

        #endregion

        #region Threshold values

        /// <summary>
        /// Free running counter warning hours.
        /// </summary>
        public static double FreeRunningCounterWarningHours = 12.0;

        /// <summary>
        /// Free running counter error hours.
        /// </summary>
        public static double FreeRunningCounterErrorHours = 24.0;

        /// <summary>
        /// Multiboard agitation synch counter threshold
        /// </summary>
        public static double MultiBoardAgitationSynchEveryDays = 2.0;

        #endregion Threshold values

        #region Limits for Configuration

        public const int MaxPerBoardSimultaneousLimit = 24;
        public const int MaxSimultaneous = 4;
        public const int MaxCompsInFormula = 24;
        /// <summary>
        /// The main and optional board counts add up to this per-board total, 16 + 8 = 24.
        /// </summary>
        public const int MaxCircuitPerBoard = 24;
        public const int MaxCircuitOnMainBoard = 16;
        public const int MaxCircuitOnOptionalBoard = 8;

        public const int CapTimeOutDsec = 30;

        #endregion Limits for Configuration

        #region Limits for StatusTags

        public const int ElevatorMovementTimeoutDsec = 200;
        public const int ElevatorEncoderTimeoutMsec = 250;
        public const int ElevatorCanSensorDelayCsec = 25;
        public const int ElevatorCanSensorDelaySteps = 0;
        public const double EncoderResolutionMm = 1.0;
        public const int ElevatorPuncherDelayCsec = 0;
        public const int ElevatorPuncherDelaySteps = 0;
        
        #endregion

        #region Initial addresses

        /// <summary>
        /// Offsets rise through this list; the first two are both 0.
        /// </summary>
        public const int ConfigurationInitialAddress = 0;
        public const int ConfigurationInitialAddressEEProm1 = 0;
        public const int ConfigurationInitialAddressEEProm2 = 199;
        public const int ConfigurationInitialAddressEEProm3 = 227;
        public const int ConfigurationInitialAddressEEProm4 = 427;
        public const int StatusInitialAddress = 453;
        public const int CommandsInitialAddress = 770;
        public const int VolumetricDispenseInitialAddress = 847;
        public const int GravimetricDispenseInitialAddress = 1208;
        public const int FreeEEPromBytesInitialAddress = 1297;
        public const int TimersInitialAddress = 1347;
        public const int ConfigurationInitialAddressEEProm7 = 1397;

        #endregion
    }

    #endregion

    #region Conversions

    /// <summary>
    /// Bit arrays here are indexed from the least significant bit: element i stands for 2 to the
    /// power i, in both directions of conversion.
    /// </summary>
    public static class Conversions
    {
        /// <summary>
        /// Create bool bit array (MSB .. LSB)
        /// </summary>
        /// <param name="pInt"></param>
        /// <param name="pBits"></param>
        /// <returns></returns>
        public static bool[] IntToBoolBitArray(int pInt, int pBits)
        {

            try
            {
                // The array length is pBits, so bits of pInt at or above pBits are dropped; a
                // negative pBits makes the allocation throw, and the exception is rethrown.
                bool[] myArray = new bool[pBits];
                for (int i = 0; i < pBits; i++)
                {
                    // Element i tests bit i, so 6 with 4 bits gives false, true, true, false.
                    myArray[i] = ((pInt & (int)Math.Pow(2.0, i)) != 0);
                }

                return myArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts bool array in a Int16 (array.lenght MSB .. LSB)
        /// </summary>
        /// <remarks>
        /// Max array lenght is 2 bytes
        /// </remarks>
        /// <param name="pBitArray"></param>
        /// <returns></returns>
        public static Int16 BoolBitArrayToInt16(bool[] pBitArray)
        {
            try
            {
                Int16 myRes = 0;
                // Adds 2 to the power i for each true element, so false, true, true gives 6; an
                // empty array gives 0.
                for (int i = 0; i < pBitArray.Length; i++)
                {
                    if (pBitArray[i])
                        myRes += (Int16)Math.Pow(2.0, i);
                }

                return myRes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts bool array in a Int32 (array.lenght MSB .. LSB)
        /// </summary>
        /// <remarks>
        /// Max array lenght is 32
        /// </remarks>
        /// <param name="pBitArray"></param>
        /// <returns></returns>
        public static Int32 BoolBitArrayToInt(bool[] pBitArray)
        {
            try
            {
                Int32 myRes = 0;
                // Same summing as BoolBitArrayToInt16, with a 32-bit result.
                for (int i = 0; i < pBitArray.Length; i++)
                {
                    if (pBitArray[i])
                        myRes += (int)Math.Pow(2.0, i);
                }

                return myRes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts bool array in a long (array.lenght MSB .. LSB)
        /// </summary>
        /// <remarks>
        /// Max array lenght is 64
        /// </remarks>
        /// <param name="pBitArray"></param>
        /// <returns></returns>
        public static long BoolBitArrayToLong(bool[] pBitArray)
        {
            try
            {
                long myRes = 0;
                // Same summing, with a 64-bit result.
                for (int i = 0; i < pBitArray.Length; i++)
                {
                    if (pBitArray[i])
                        myRes += (long)Math.Pow(2.0, i);
                }

                return myRes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Create bool bit array for Long (MSB .. LSB)
        /// </summary>
        /// <param name="pLong"></param>
        /// <param name="pBits"></param>
        /// <returns></returns>
        public static bool[] LongToBoolBitArray(long pLong, int pBits)
        {

            try
            {
                bool[] myArray = new bool[pBits];
                for (int i = 0; i < pBits; i++)
                {
                    // Long counterpart of IntToBoolBitArray: element i is bit i of pLong.
                    myArray[i] = ((pLong & (long)Math.Pow(2.0, i)) != 0);
                }

                return myArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads up to four hex digits as two byte pairs and combines them into a value from 0 to
        /// 65535.
        /// </summary>
        public static GetIntFromHexStringResult GetIntFromHexString(string pHexStringValue, bool pAllowEmptyString, bool pLSBFirst)
        {
            GetIntFromHexStringResult myRes = new GetIntFromHexStringResult();

            try
            {
                // An empty string is not parsed: Result is 0 and Success simply mirrors
                // pAllowEmptyString.
                if (pHexStringValue == "")
                {
                    myRes.Success = pAllowEmptyString;
                    myRes.Result = 0;
                }
                else
                {
                    // Trimm if the string is too long.
                    if (pHexStringValue.Length > 4)
                    {
                        // The string is too long
                        myRes.IsCut = true;

                        // Trimm the string to be 4 char long
                        pHexStringValue = pHexStringValue.Substring(pHexStringValue.Length - 4, 4);
                    }

                    // Resize the string to be 4 char long
                    pHexStringValue = ResizeHexString(pHexStringValue);

                    string myStr = "";
                    string myStr2 = "";

                    // Normally the first pair is the high byte; pLSBFirst swaps the pairs. Padding
                    // happens before the swap, so AB read LSB first becomes 00AB, lands in the
                    // high byte and gives 43776.
                    if (!pLSBFirst)
                    {
                        myStr = pHexStringValue.Substring(0, 2);
                        myStr2 = pHexStringValue.Substring(2, 2);
                    }
                    else
                    {
                        myStr2 = pHexStringValue.Substring(0, 2);
                        myStr = pHexStringValue.Substring(2, 2);
                    }

                    // High pair times 256 plus low pair: 1A2B gives 26 * 256 + 43 = 6699, or 11034
                    // with pLSBFirst.
                    myRes.Result = ((256 * int.Parse(myStr, System.Globalization.NumberStyles.HexNumber)) +
                                    int.Parse(myStr2, System.Globalization.NumberStyles.HexNumber));

                    myRes.Success = true;
                }
            }
            catch
            {
                // Any exception, such as from a null string or a non-hex digit, replaces the
                // partly filled result with a fresh one, so an IsCut set earlier is not returned.
                myRes = new GetIntFromHexStringResult();
            }

            return myRes;
        }

        /// <summary>
        /// Resize string to hex given lenght
        /// </summary>
        /// <param name="pStr"></param>
        /// <returns></returns>
        private static string ResizeHexString(string pStr)
        {
            try
            {
                // Left-pads with zeros up to four characters, e.g. ABC becomes 0ABC; strings of
                // four or more characters pass through unchanged.
                for (int i = pStr.Length; i < 4; i++)
                {
                    pStr = "0" + pStr;
                }

                return pStr;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }

    #endregion

    #region ByteBitFlagConversion

    /// <summary>
    /// Maps a flag number to a byte index and a bit index within that byte, eight flags per byte,
    /// and reads or sets that bit in a byte array.
    /// </summary>
    public class ByteBitFlagConversion
    {
        /// <summary>
        /// Static, yet reassigned by every constructor call, including the ones made inside
        /// FromFlag and FromByteBit.
        /// </summary>
        private static velveVex.ILog _Log;

        public ByteBitFlagConversion()
        {
            _Log = velveVex.LogManager.GetLogger(this.GetType().Name);
        }

        /// <summary>
        /// Flag's index of byte array
        /// </summary>
        public Int32 ByteIndex { get; private set; }

        /// <summary>
        /// Flag's index of bit of byte
        /// </summary>
        public Int32 BitIndex { get; private set; }

        /// <summary>
        /// Flag's index (inside byte array)
        /// </summary>
        public Int32 Flag { get; private set; }

        /// <summary>
        /// Convert Flag to ByteIndex and BitIndex
        /// </summary>
        /// <param name="pFlag"></param>
        /// <returns></returns>
        public static ByteBitFlagConversion FromFlag(Int32 pFlag)
        {
            try
            {
                // Integer division and remainder by 8: flag 13 gives byte 1, bit 5. C# truncates
                // toward zero, so -1 gives byte 0, bit -1.
                return new ByteBitFlagConversion()
                {
                    Flag = pFlag,
                    ByteIndex = pFlag / 8,
                    BitIndex = pFlag % 8
                };
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Convert ByteIndex and BitIndex to Flag
        /// </summary>
        /// <param name="pByteIndex"></param>
        /// <param name="pBitIndex"></param>
        /// <returns></returns>
        public static ByteBitFlagConversion FromByteBit(Int32 pByteIndex, Int32 pBitIndex)
        {
            try
            {
                // BitIndex is stored as given and not reduced, so byte 1, bit 9 yields flag 17
                // while BitIndex stays 9.
                return new ByteBitFlagConversion()
                {
                    ByteIndex = pByteIndex,
                    BitIndex = pBitIndex,
                    Flag = (pByteIndex * 8) + pBitIndex
                };
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Get value of bit of byte inside Raw
        /// </summary>
        /// <returns></returns>
        public static bool GetFlag(byte[] pByteArray, int pFlag)
        {
            try
            {
                bool myRes = false;
                var myByteBitConverter = ByteBitFlagConversion.FromFlag(pFlag);
                // A null array, or a flag past the end of the array, reads as false instead of
                // throwing.
                if (pByteArray != null && pByteArray.Length > myByteBitConverter.ByteIndex)
                {
                    // Mask for the bit, e.g. 32 for bit 5; the flag is true only when that bit is
                    // set.
                    var myBitIndexPow = (Int32)Math.Pow(2, myByteBitConverter.BitIndex);
                    myRes = ((pByteArray[myByteBitConverter.ByteIndex] & myBitIndexPow) == myBitIndexPow);
                }

                return myRes;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Set value of bit of byte inside Raw
        /// </summary>
        /// <param name="pByteArray"></param>
        /// <param name="pFlag"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public static byte[] SetFlag(byte[] pByteArray, int pFlag, bool pValue)
        {
            try
            {
                byte[] myres = null;
                if (pByteArray != null)
                {
                    // Works on a copy, so the caller's array is not changed and the result exists
                    // only in the returned array; a null input returns null.
                    myres = (byte[])pByteArray.Clone();
                    var myByteBitConverter = ByteBitFlagConversion.FromFlag(pFlag);
                    // A flag past the end of the array returns the copy unchanged.
                    if (pByteArray.Length > myByteBitConverter.ByteIndex)
                    {
                        var myBitIndexPow = myByteBitConverter.GetBitIndexPow();
                        if (pValue)
                        {
                            myres[myByteBitConverter.ByteIndex] = (byte)(myres[myByteBitConverter.ByteIndex] | myBitIndexPow);
                        }
                        else
                        {
                            // Clearing ANDs with the mask's complement limited to eight bits: flag
                            // 10 is byte 1, bit 2, mask 4, complement 0xFB.
                            int myComplementBitIndexPow = (~myBitIndexPow) & 0xFF;
                            myres[myByteBitConverter.ByteIndex] = (byte)(myres[myByteBitConverter.ByteIndex] & myComplementBitIndexPow);
                        }
                    }
                }
                return myres;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Count of 2 for BitIndex
        /// </summary>
        /// <returns></returns>
        public Int32 GetBitIndexPow()
        {
            // 2 raised to BitIndex, e.g. 32 for bit 5.
            return (Int32)Math.Pow(2, BitIndex);
        }
    }

    /// <summary>
    /// ByteBitFlagConversion's flag read and write on a status or command word.
    /// </summary>
    public static class ByteArrayFlagExtensions
    {
        /// <summary>
        /// Extension form, so a word can be tested as bytes.GetFlag(13).
        /// </summary>
        public static bool GetFlag(this byte[] pByteArray, int pFlag)
        {
            return ByteBitFlagConversion.GetFlag(pByteArray, pFlag);
        }

        /// <summary>
        /// Like ByteBitFlagConversion.SetFlag, this returns a new array; the caller must keep the
        /// returned array to see the change.
        /// </summary>
        public static byte[] SetFlag(this byte[] pByteArray, int pFlag, bool pValue)
        {
            return ByteBitFlagConversion.SetFlag(pByteArray, pFlag, pValue);
        }
    }

    #endregion
}
