/*
 * Builds and checks short time-of-day strings and splits command lines, offering each as a static
 * method and as a COM-visible instance wrapper. A string is built by passing the current hour,
 * minute and second through Crypting and Common.GetStringFromByteArray. The checker applies the
 * matching text-to-bytes and decode calls, rebuilds a time on today's date and accepts it if it is
 * recent enough. A separate reader loads tab-separated language rows from a text file into
 * TintWiseLanguage objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using HERO_License;

namespace HERO_StarterUtilities
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach these
    /// methods only through IStarterUtilities.
    /// </summary>
    [Guid("8CCFBCD1-1784-4AC9-AC49-E4843691D83F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class StarterUtilities : IStarterUtilities
    {
        /// <summary>
        /// pValues goes to the Crypting constructor, and the encoded local time of day is returned
        /// as text.
        /// </summary>
        public static string StaticGetValidationArgumentsString(byte[] pValues)
        {
            try
            {
                // Hour, minute and second fill the first three bytes and the fourth stays 0; each
                // fits a byte because hours run 0-23 and minutes and seconds 0-59.
                byte[] tValidation_Values = new byte[4];
                tValidation_Values[0] = Convert.ToByte(DateTime.Now.Hour);
                tValidation_Values[1] = Convert.ToByte(DateTime.Now.Minute);
                tValidation_Values[2] = Convert.ToByte(DateTime.Now.Second);

                Crypting tCrypting = new Crypting(pValues);
                string tValidationArgument = Common.GetStringFromByteArray(tCrypting.EncodeBytes(tValidation_Values));

                return tValidationArgument;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Any exception while decoding or building the date is swallowed and reported as false, so
        /// callers never see an error from a malformed argument.
        /// </summary>
        public static bool StaticValidateArgumentsString(string pArgument, int pRangeMilliSeconds)
        {
            bool tResult = false;

            try
            {
                byte[] tValidation_Values;

                // The conversion order is the reverse of the one used when a string is built: text
                // to bytes first, then DecodeBytes.
                byte[] tArgument_Bytes = Common.GetByteArrayFromString(pArgument);
                Crypting tCrypting = new Crypting(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 });
                tValidation_Values = tCrypting.DecodeBytes(tArgument_Bytes);

                // The first three decoded bytes become hour, minute and second on today's date;
                // fewer than three bytes, or a value such as hour 24, throws and ends in false.
                DateTime tValidation_DateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, tValidation_Values[0], tValidation_Values[1], tValidation_Values[2]);
                // Example: a string made at 23:59:50 and checked at 00:00:05 builds today
                // 23:59:50, which lies ahead, so it moves back one day and its age becomes 15000
                // ms.
                if (tValidation_DateTime > DateTime.Now)
                {
                    //The time of day lies ahead, so it was created before midnight
                    tValidation_DateTime = tValidation_DateTime.AddDays(-1);
                }

                TimeSpan tValidation_Age = DateTime.Now - tValidation_DateTime;

                // The bound is inclusive: an age exactly equal to pRangeMilliSeconds still passes.
                if (tValidation_Age.TotalMilliseconds <= pRangeMilliSeconds)
                {
                    tResult = true;
                }
                else
                {
                    //The number of milliseconds has passed
                    tResult = false;
                }
            }
            catch
            {
                tResult = false;
            }

            return tResult;
        }

        //Common Utilities
        public static string[] StaticGetArgumentsArray(string pCommandLine)
        {
            try
            {
                List<string> tArgument_List = new List<string>();

                if (pCommandLine != null && pCommandLine != "")
                {
                    string tBuffer_String = "";
                    bool tDouble_Quote = false;
                    bool tSpace = false;
                    for (int t = 0; t < pCommandLine.Length; t++)
                    {
                        if (tDouble_Quote)
                        {
                            // A closing quote ends the argument even when a letter follows, so a"b
                            // c"d gives ab c and d.
                            if (pCommandLine[t] == '"')
                            {
                                tSpace = true;
                                tDouble_Quote = false;
                                //Move Buffer to Array if Not Empty
                            }
                            else
                            {
                                tBuffer_String = tBuffer_String + pCommandLine[t];
                            }
                        }
                        else
                        {
                            if (pCommandLine[t] == ' ')
                            {
                                tSpace = true;
                                //Move Buffer to Array if Not Empty
                            }
                            else if (pCommandLine[t] == '"')
                            {
                                tDouble_Quote = true;
                            }
                            else
                            {
                                tBuffer_String = tBuffer_String + pCommandLine[t];
                            }
                        }

                        if (tSpace)
                        {
                            // The Trim test drops empty pieces from repeated spaces or empty
                            // quotes, and also quoted arguments made only of spaces.
                            if (tBuffer_String.Trim() != "")
                            {
                                tArgument_List.Add(tBuffer_String);
                            }
                            tSpace = false;
                            tBuffer_String = "";
                        }
                    }//for t

                    // Flushes the last argument, which has no trailing separator; an unclosed
                    // quote keeps everything after it in this final argument.
                    if(tBuffer_String.Trim() != "")
                    {
                        tArgument_List.Add(tBuffer_String);
                    }
                }

                return tArgument_List.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The first line is read and discarded before the loop; each later line needs at least
        /// five tab-separated fields, or the split array is indexed past its end and the exception
        /// is rethrown.
        /// </summary>
        public static List<TintWiseLanguage> StaticGetTintWiseLanguages(string pFilePath)
        {

            try
            {
                List<TintWiseLanguage> tTintWiseLanguages = new List<TintWiseLanguage>();
                StreamReader tStreamReader = new StreamReader(pFilePath);
                TintWiseLanguage tTintWiseLanguage = new TintWiseLanguage();
                int tLine_Number = 0;
                tStreamReader.ReadLine();


                while (!tStreamReader.EndOfStream)
                {
                    tLine_Number += 1;
                    if (tLine_Number > 1)
                    {
                        tTintWiseLanguage = new TintWiseLanguage();
                        string[] tLanguage_Words = tStreamReader.ReadLine().Split('\t');
                        tTintWiseLanguage.Name = tLanguage_Words[0];
                        tTintWiseLanguage.NativeName = tLanguage_Words[1];
                        tTintWiseLanguage.EnglishName = tLanguage_Words[2];
                        tTintWiseLanguage.DisplayName = tLanguage_Words[3];
                        tTintWiseLanguage.TintWiseName = tLanguage_Words[4];
                        tTintWiseLanguages.Add(tTintWiseLanguage);
                    }
                }
                tStreamReader.Close();
                return tTintWiseLanguages;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //---------------  Interface Members ------------------
        #region Interface Members

        public string GetValidationArgumentsString(byte[] pValues)
        {
            // Each interface member forwards to the matching static method, so COM callers and
            // direct .NET callers get the same results.
            try
            {
                return StaticGetValidationArgumentsString(pValues);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public bool ValidateArgumentsString(string pArgument, int pRangeMilliSeconds)
        {
            try
            {
                return StaticValidateArgumentsString(pArgument, pRangeMilliSeconds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string[] GetArgumentsArray(string pCommandLine)
        {
            try
            {
                return StaticGetArgumentsArray(pCommandLine);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

    }//class

    /// <summary>
    /// Holds one row of the language file read by StaticGetTintWiseLanguages; every property starts
    /// as an empty string rather than null.
    /// </summary>
    public class TintWiseLanguage
    {
        private string _Name = "";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _NativeName = "";
        public string NativeName
        {
            get { return _NativeName; }
            set { _NativeName = value; }
        }

        private string _EnglishName = "";
        public string EnglishName
        {
            get { return _EnglishName; }
            set { _EnglishName = value; }
        }

        private string _DisplayName = "";
        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }

        private string _TintWiseName = "";
        public string TintWiseName
        {
            get { return _TintWiseName; }
            set { _TintWiseName = value; }
        }
    }
}//namespace
