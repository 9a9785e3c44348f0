/*
 * Converts dispensing-can states, canister levels, colors and view models into WPF display values:
 * Visibility, Color, Brush, translated text, relative image URIs, icon resources and new
 * user-control instances for popups. Each class stands alone and is called by WPF data binding
 * through IValueConverter or IMultiValueConverter. Beyond an optional logger created in its
 * constructor, no class keeps state between calls. All but the image-URI converter catch
 * exceptions inside Convert, log them where a logger exists, and return a preset default such as
 * Collapsed, White, Transparent or null. Most ConvertBack methods return null or throw, so these
 * converters serve one-way bindings.
 */
using System;
using System.Text;
using System.Windows.Data;
using hDispenserInterfaces;
using hSharedStringsPCL;
using System.Windows;
using velveVex;
using hWPFControls;
using System.Windows.Media;

namespace syriRoUC
{
    /// <summary>
    /// Maps a can's E_DispensingCanStatus plus a string parameter to Visibility, so several
    /// elements bound to the same status can each pick a group. "0" shows for waiting states
    /// (Initialized, AssignedToDevice, Started, NotStarted), "2" shows only for InProgress, and any
    /// other parameter shows for the stopped, interrupted and finished states. Example:
    /// InterruptedByUser with parameter "1" gives Visible, and with "0" or "2" gives Collapsed.
    /// </summary>
    public class CanItemStatusToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Logger named after the concrete class, created once per converter instance in the
        /// constructor and used only to record exceptions caught in Convert.
        /// </summary>
        private ILog _Log = null;
        public CanItemStatusToVisibilityConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Default result, also returned after any exception is logged.
            Visibility lReturn = Visibility.Collapsed;
            try
            {
                // Unboxing cast: a null or non-enum value throws here, is logged, and the element
                // stays Collapsed.
                E_DispensingCanStatus lInput = (E_DispensingCanStatus)value;
                // A non-string parameter throws and ends up Collapsed; a null parameter is allowed
                // and falls into each inner default branch.
                string lParam = (string)parameter;

                // Statuses not listed in any case keep Collapsed for every parameter.
                switch (lInput)
                {
                    // Waiting group: only parameter "0" makes the element visible.
                    case E_DispensingCanStatus.Initialized:
                    case E_DispensingCanStatus.AssignedToDevice:
                    case E_DispensingCanStatus.Started:
                    case E_DispensingCanStatus.NotStarted:
                        switch (lParam)
                        {
                            case "0":
                                lReturn = Visibility.Visible;
                                break;
                            default:
                                lReturn = Visibility.Collapsed;
                                break;
                        }
                        break;

                    // Stopped, interrupted and finished group: visible for every parameter except
                    // "0" and "2", null included.
                    case E_DispensingCanStatus.Undefined:
                    case E_DispensingCanStatus.NotDispensable:
                    case E_DispensingCanStatus.DeviceModeNotSet:
                    case E_DispensingCanStatus.DeviceNotReadyToStart:
                    case E_DispensingCanStatus.InterruptedByScaleError:
                    case E_DispensingCanStatus.InterruptedByScaleFault:
                    case E_DispensingCanStatus.InterruptedByTareError:
                    case E_DispensingCanStatus.InterruptedByUser:
                    case E_DispensingCanStatus.InterruptedByCanSensor:
                    case E_DispensingCanStatus.InterruptedByCapSensor:
                    case E_DispensingCanStatus.InterruptedByGenericAlarm:
                    case E_DispensingCanStatus.InterruptedByCommunicationTimeout:
                    case E_DispensingCanStatus.InterruptedByCommunicationError:
                    case E_DispensingCanStatus.InterruptedByRuntimeError:
                    case E_DispensingCanStatus.InterruptedByUndefinedError:
                    case E_DispensingCanStatus.RefillNeeded:
                    case E_DispensingCanStatus.CurrentDispenseComplete:
                    case E_DispensingCanStatus.ReadyToProceed:
                    case E_DispensingCanStatus.Completed:
                        switch (lParam)
                        {
                            case "0":
                            case "2":
                                lReturn = Visibility.Collapsed;
                                break;
                            default:
                                lReturn = Visibility.Visible;
                                break;
                        }
                        break;

                    // InProgress is the only status that makes the "2" element visible.
                    case E_DispensingCanStatus.InProgress:
                        switch (lParam)
                        {
                            case "2":
                                lReturn = Visibility.Visible;
                                break;
                            default:
                                lReturn = Visibility.Collapsed;
                                break;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
            return lReturn;
        }

        /// <summary>
        /// Throws, so this converter can only serve one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows an element only when the bound amount is a boxed double greater than zero. A value of
    /// 0.0, a negative number or null gives Collapsed, and so does a number of another type such as
    /// int or decimal. Example: 12.5 gives Visible, and an int 5 gives Collapsed because the is
    /// double test fails.
    /// </summary>
    public class CanDispensedAmountToVisibilityConverter : IValueConverter
    {
        private ILog _Log = null;
        public CanDispensedAmountToVisibilityConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility lReturn = Visibility.Collapsed;
            try
            {
                if (value != null && value is double)
                {
                    // The comparison is strict, so an exact 0.0 stays Collapsed; NaN also fails it
                    // and stays Collapsed.
                    if ((double)value > 0.0)
                    {
                        lReturn = Visibility.Visible;
                    }
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
            return lReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
 
    /// <summary>
    /// Visibility for an insert-can message: Visible only for Initialized, AssignedToDevice and
    /// NotStarted. Every other status gives Collapsed through the shared default, including
    /// statuses not named in the switch such as DeviceNotReadyToStart or InterruptedByScaleError.
    /// Unlike the parameterized status converter above, Started does not show here.
    /// </summary>
    public class CanItemStatusToVisibilityConverterInsertMessage : IValueConverter
    {
        private ILog _Log = null;
        public CanItemStatusToVisibilityConverterInsertMessage()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility lReturn = Visibility.Collapsed;
            try
            {
                // A null or non-enum value throws, is logged, and leaves the result Collapsed.
                E_DispensingCanStatus lInput = (E_DispensingCanStatus)value;
                
                switch (lInput)
                {
                    case E_DispensingCanStatus.Initialized:
                    case E_DispensingCanStatus.AssignedToDevice:
                    case E_DispensingCanStatus.NotStarted:
                        lReturn = Visibility.Visible;
                        break;

                    // These labels all share the default branch, so adding or removing a status
                    // here changes nothing; only the three cases above produce Visible.
                    case E_DispensingCanStatus.Undefined:
                    case E_DispensingCanStatus.NotDispensable:
                    case E_DispensingCanStatus.DeviceModeNotSet:
                    case E_DispensingCanStatus.Started:
                    case E_DispensingCanStatus.InProgress:
                    case E_DispensingCanStatus.InterruptedByTareError:
                    case E_DispensingCanStatus.InterruptedByScaleFault:
                    case E_DispensingCanStatus.InterruptedByUser:
                    case E_DispensingCanStatus.InterruptedByCanSensor:
                    case E_DispensingCanStatus.InterruptedByCapSensor:
                    case E_DispensingCanStatus.InterruptedByGenericAlarm:
                    case E_DispensingCanStatus.InterruptedByCommunicationTimeout:
                    case E_DispensingCanStatus.InterruptedByCommunicationError:
                    case E_DispensingCanStatus.InterruptedByRuntimeError:
                    case E_DispensingCanStatus.InterruptedByUndefinedError:
                    case E_DispensingCanStatus.RefillNeeded:
                    case E_DispensingCanStatus.CurrentDispenseComplete:
                    case E_DispensingCanStatus.ReadyToProceed:
                    case E_DispensingCanStatus.Completed:
                    default:
                        lReturn = Visibility.Collapsed;
                        break;
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
            return lReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Turns an hDispensingCanInfo into an opaque Color built from its DisplayColor_R/G/B when
    /// HasDisplayColor is true. Null, other types, a can without a display color and any logged
    /// exception all give White. The result is a Color struct, not a Brush object.
    /// </summary>
    public class DispensingCanInfoToBrushConverter : IValueConverter
    {
        private ILog _Log = null;
        public DispensingCanInfoToBrushConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Color lReturn = Colors.White;
            try
            {
                if (value != null && value is hDispensingCanInfo)
                {
                    hDispensingCanInfo lInput = value as hDispensingCanInfo;
                    // Without a display color the channels are not read and White stays.
                    if (lInput.HasDisplayColor == true)
                    {
                        // Alpha is fixed at 255, so the color is fully opaque; each channel is
                        // narrowed to a byte by cast.
                        lReturn = Color.FromArgb(255, (byte)lInput.DisplayColor_R, (byte)lInput.DisplayColor_G, (byte)lInput.DisplayColor_B);
                    }
                }
            }
            catch(Exception e)
            {
                _Log.Error("Runtime error",e);
            }
            return lReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Turns a can status into display text from the shared string resources; this class has no
    /// logger, and any exception returns null. Most statuses map to the resource of the same name,
    /// but three are mapped differently. InterruptedByScaleFault shows the InterruptedByScaleError
    /// text, InterruptedByScaleError shows UnableToConnectTheScale, and InterruptedByTareError
    /// shows UnableToTareTheScale.
    /// </summary>
    public class CanStatusTranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Initialize return value
                object lReturn = null;
                // Anything that is not an E_DispensingCanStatus, null included, returns null,
                // which leaves the bound text empty.
                if (value != null && value is hDispenserInterfaces.E_DispensingCanStatus)
                {
                    hDispenserInterfaces.E_DispensingCanStatus lCanisterStatus = (hDispenserInterfaces.E_DispensingCanStatus)value;
                    switch (lCanisterStatus)
                    {
                        case E_DispensingCanStatus.InterruptedByScaleFault:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByScaleError;
                            break;
                        case E_DispensingCanStatus.Initialized:
                            lReturn = hSharedStringsPCL.Properties.Resources.Initialized;
                            break;
                        case E_DispensingCanStatus.NotDispensable:
                            lReturn = hSharedStringsPCL.Properties.Resources.NotDispensable;
                            break;
                        case E_DispensingCanStatus.AssignedToDevice:
                            lReturn = hSharedStringsPCL.Properties.Resources.AssignedToDevice;
                            break;
                        case E_DispensingCanStatus.DeviceModeNotSet:
                            lReturn = hSharedStringsPCL.Properties.Resources.DeviceModeNotSet;
                            break;
                        case E_DispensingCanStatus.DeviceNotReadyToStart:
                            lReturn = hSharedStringsPCL.Properties.Resources.DeviceNotReadyToStart;
                            break;
                        case E_DispensingCanStatus.Started:
                            lReturn = hSharedStringsPCL.Properties.Resources.Started;
                            break;
                        case E_DispensingCanStatus.NotStarted:
                            lReturn = hSharedStringsPCL.Properties.Resources.NotStarted;
                            break;
                        case E_DispensingCanStatus.InProgress:
                            lReturn = hSharedStringsPCL.Properties.Resources.InProgress;
                            break;
                        case E_DispensingCanStatus.InterruptedByUser:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByUser;
                            break;
                        case E_DispensingCanStatus.RefillNeeded:
                            lReturn = hSharedStringsPCL.Properties.Resources.RefillNeeded;
                            break;
                        case E_DispensingCanStatus.InterruptedByCanSensor:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByCanSensor;
                            break;
                        case E_DispensingCanStatus.InterruptedByCapSensor:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByCapSensor;
                            break;
                        case E_DispensingCanStatus.InterruptedByGenericAlarm:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByGenericAlarm;
                            break;
                        case E_DispensingCanStatus.InterruptedByCommunicationTimeout:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByCommunicationTimeout;
                            break;
                        case E_DispensingCanStatus.InterruptedByCommunicationError:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByCommunicationError;
                            break;
                        case E_DispensingCanStatus.InterruptedByRuntimeError:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByRuntimeError;
                            break;
                        case E_DispensingCanStatus.InterruptedByUndefinedError:
                            lReturn = hSharedStringsPCL.Properties.Resources.InterruptedByUndefinedError;
                            break;
                        case E_DispensingCanStatus.CurrentDispenseComplete:
                            lReturn = hSharedStringsPCL.Properties.Resources.CurrentDispenseComplete;
                            break;
                        case E_DispensingCanStatus.ReadyToProceed:
                            lReturn = hSharedStringsPCL.Properties.Resources.ReadyToProceed;
                            break;
                        case E_DispensingCanStatus.Completed:
                            lReturn = hSharedStringsPCL.Properties.Resources.Completed;
                            break;
                        case E_DispensingCanStatus.InterruptedByScaleError:
                            lReturn = hSharedStringsPCL.Properties.Resources.UnableToConnectTheScale;
                            break;
                        case E_DispensingCanStatus.InterruptedByTareError:
                            lReturn = hSharedStringsPCL.Properties.Resources.UnableToTareTheScale;
                            break;
                        // Reached by statuses without their own case, such as Undefined, and by
                        // numeric values with no enum name.
                        default:
                            // look up a translation by the status name, else fall back to the plain name
                            lReturn = SharedString.GetString(lCanisterStatus.ToString());
                            if (lReturn == null || (lReturn as string) == "")
                                lReturn = lCanisterStatus.ToString();
                            break;
                    }
                }

                // Return lReturn
                return lReturn;
            }
            catch
            {
                // In case of EXCEPTION, return null!
                return null;
            }
        }

        /// <summary>
        /// Returns null instead of throwing.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Gives the display color of a colorant or a canister association. BaseColorantInfo is tested
    /// first, then hCanisterAssociation, and each builds an opaque Color from DisplayColor_R/G/B.
    /// Null or any other type keeps DodgerBlue, and so does an exception, which is logged.
    /// </summary>
    public class ComponentInfoToColorBrushConverter : IValueConverter
    {
        private ILog _Log = null;
        public ComponentInfoToColorBrushConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Color lReturn = Colors.DodgerBlue;
            try
            {
                // The is test also rejects null, so null reaches the default without an exception.
                if (value is hDispenserInterfaces.BaseColorantInfo)
                {
                    hDispenserInterfaces.BaseColorantInfo lColorant = (hDispenserInterfaces.BaseColorantInfo)value;
                    lReturn = Color.FromArgb(255, (byte)lColorant.DisplayColor_R, (byte)lColorant.DisplayColor_G, (byte)lColorant.DisplayColor_B);
                }
                else if(value is hDispenserInterfaces.hCanisterAssociation)
                {
                    // The as cast here cannot yield null, because the is test above has already
                    // matched.
                    hCanisterAssociation lAssociation = value as hCanisterAssociation;
                    lReturn = Color.FromArgb(255, (byte)lAssociation.DisplayColor_R, (byte)lAssociation.DisplayColor_G, (byte)lAssociation.DisplayColor_B);
                }
            }
            catch(Exception e)
            {
                _Log.Error("Runtime error", e);
            }
            return lReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns brush colors according to a bool value
    /// </summary>
    public class BoolToFillSoldColorBrushConverter : IValueConverter
    {
        /// <summary>
        /// Per-instance logger named after the class, used only by the catch in Convert.
        /// </summary>
        private ILog _Log = null;
        public BoolToFillSoldColorBrushConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Only a boxed true yields a green brush; false, null and non-bool values give red. A new
        /// SolidColorBrush is allocated on every call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The red brush is created first and replaced when the test passes, so a true input
            // allocates two brushes.
            SolidColorBrush lResult = new SolidColorBrush(Colors.Red);
            try
            {
                if (value != null && value is bool && (bool)value == true)
                    lResult = new SolidColorBrush(Colors.Green);
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
            return lResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null; the bool-to-brush mapping is not reversed.
            return null;
        }
    }

    /// <summary>
    /// Converts a boolean to a Visibility value. A parameter can be used to reverse the return value.
    /// </summary>
    public class ParametrizedBooleanToVisibilityConverter : IValueConverter
    {
        private ILog _Log = null;
        public ParametrizedBooleanToVisibilityConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// The parameter decides the direction. With a null parameter, true gives Visible. A
        /// parameter that converts to false flips the result. An exception gives Hidden.
        /// </summary>
        public object Convert(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
        {
            Visibility lReturn = Visibility.Collapsed;
            try
            {
                // Non-bool values, null and a null nullable all leave this false, which maps to
                // Collapsed unless the parameter inverts it.
                bool lInput = false;

                // Convert the value to Boolean // bool? or bool.
                if (pValue is bool)
                    lInput = (bool)pValue;
                else if (pValue is bool?)
                {
                    // Get value of a nullable argument
                    bool? nullable = (bool?)pValue;
                    lInput = (nullable.HasValue && nullable.Value == true);
                }

                // A string parameter goes through Convert.ToBoolean, so "False" in any letter case
                // inverts and "True" does not, while text such as "no" throws a FormatException.
                // Example: value true with "False" gives Collapsed, and value null with "False"
                // gives Visible.
                if (pParameter != null && System.Convert.ToBoolean(pParameter) == false)
                    lInput = !lInput;

                //Return the visibility
                lReturn = lInput ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                // On error the element is Hidden rather than Collapsed, so it keeps its space in
                // the layout.
                lReturn = Visibility.Hidden;
            }
            return lReturn;
        }

        /// <summary>
        /// Accepts only a Visibility. Visible gives true, while Hidden, Collapsed and any
        /// non-Visibility input give false. The parameter is not consulted here.
        /// </summary>
        public object ConvertBack(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
        {
            bool lReturn = false;
            try
            {
                //Convert the Visibility to Boolean.
                if (pValue is Visibility)
                    lReturn = (Visibility)pValue == Visibility.Visible;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                lReturn = false;
            }
            return lReturn;
        }

    }

    /// <summary>
    /// Converts a title string in a Visibility value
    /// </summary>
    public class UCTitleVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Per-instance logger named after the class, used only by the catch in Convert.
        /// </summary>
        private ILog _Log = null;
        public UCTitleVisibilityConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Shows a title element only when the bound value is a non-empty string.
        /// </summary>
        public object Convert(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
        {
            Visibility lReturn = Visibility.Collapsed;
            try
            {
                string lInput = "";

                // Non-string values, including null, are treated as empty and hide the title.
                if (pValue is string)
                    lInput = (string)pValue;

                //Return the visibility
                lReturn = string.IsNullOrEmpty(lInput) ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                // Hidden on failure, the same convention as the boolean converter above.
                lReturn = Visibility.Hidden;
            }
            return lReturn;
        }

        public object ConvertBack(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
        {
            return null;
        }

    }

    /// <summary>
    /// Chooses a relative image URI for a fill-up state; this converter has no try/catch and no
    /// logger. It accepts the E_XFFillUpImage enum or a raw int, which is unboxed straight into the
    /// enum. Null and unmatched values give null, which leaves the image empty.
    /// </summary>
    public class XFFillUpStatusToUriConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Uri lReturn = null;
            if (value != null)
            {
                if (value is syriRo.ViewModels.E_XFFillUpImage || value is int)
                {
                    // The CLR lets a boxed int be unboxed as an enum whose underlying type is int;
                    // the number must match one of the members below to produce a URI.
                    syriRo.ViewModels.E_XFFillUpImage lStat = (syriRo.ViewModels.E_XFFillUpImage)value;
                    switch(lStat)
                    {
                        case syriRo.ViewModels.E_XFFillUpImage.OnScale:
                            // The paths are relative, so they are resolved against the base URI of
                            // whatever element consumes them.
                            lReturn = new Uri(string.Format("../Images/Scale.png"), UriKind.Relative);
                            break;
                        case syriRo.ViewModels.E_XFFillUpImage.Present:
                            lReturn = new Uri(string.Format("../Images/XF_bottle_onscale.png"), UriKind.Relative);
                            break;
                        case syriRo.ViewModels.E_XFFillUpImage.NotPresent:
                            lReturn = new Uri(string.Format("../Images/XF_bottle_assembly_do_gray.png"), UriKind.Relative);
                            break;
                        case syriRo.ViewModels.E_XFFillUpImage.Disconnected:
                            lReturn = new Uri(string.Format("../Images/XF_bottle_assembly_denied.png"), UriKind.Relative);
                            break;
                        // Any other member, or an int with no matching member, leaves null.
                        default:
                            break;
                    }
                }
            }
            return lReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return null;
        }
    }

    public class LevelSensorStatusToColorConverter : IValueConverter
    {
        private ILog _Log = null;
        public LevelSensorStatusToColorConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Green for true and for anything that is not a bool; Red only for a boxed false. Example:
        /// null gives Green.
        /// </summary>
        public object Convert(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
        {
            Color lReturn = Colors.Green;
            try
            {
                if (pValue != null && pValue is bool)
                {
                    bool lInput = (bool)pValue;
                    if (lInput == false)
                    {
                        lReturn = Colors.Red;
                    }
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
            return lReturn;
        }

        /// <summary>
        /// Accepts a Visibility and returns true only for Visible; any other input, including a
        /// Color, returns false.
        /// </summary>
        public object ConvertBack(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
        {
            bool lReturn = false;
            try
            {
                //Convert the Visibility to Boolean.
                if (pValue is Visibility)
                    lReturn = (Visibility)pValue == Visibility.Visible;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                lReturn = false;
            }
            return lReturn;
        }
    }

    public class RGBToColorConverter : IValueConverter
    {
        /// <summary>
        /// Any IHasDisplayColor object becomes an opaque Color from its three channels. Null, other
        /// types and any exception give White; the exception is swallowed without logging.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Color lReturn = Colors.White; //default
            try
            {
                if (value != null && value is hDispenserInterfaces.IHasDisplayColor)
                {
                    hDispenserInterfaces.IHasDisplayColor lInput = value as hDispenserInterfaces.IHasDisplayColor;
                    lReturn = Color.FromArgb(255, (byte)lInput.DisplayColor_R, (byte)lInput.DisplayColor_G, (byte)lInput.DisplayColor_B);
                }
            }
            catch
            {
            }
            return lReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return null;
        }
    }

    public class CanisterLevelStatusToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Empty and Ok both stay Transparent, so only Warning and Alert are highlighted. The
        /// brushes come from the application resources "WarningColor" and "AlertColor". If a lookup
        /// fails, the inner catch substitutes Yellow or Red. That happens when the key is missing,
        /// when Application.Current is null, or when the resource is not a Brush.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Brush lResult = Brushes.Transparent;
            try
            {
                if (value != null && value is hDispenserInterfaces.E_CanisterLevelStatus)
                {
                    hDispenserInterfaces.E_CanisterLevelStatus lStatus = (hDispenserInterfaces.E_CanisterLevelStatus)value;
                    switch (lStatus)
                    {
                        case E_CanisterLevelStatus.Empty:
                        case E_CanisterLevelStatus.Ok:
                            // Do nothing
                            break;
                        case E_CanisterLevelStatus.Warning:
                            try
                            {
                                // FindResource throws when the key is not found, so this lookup
                                // has its own catch and returns a fixed fallback instead of
                                // reaching the outer catch, which would leave Transparent.
                                lResult = (Brush)Application.Current.FindResource("WarningColor");
                            }
                            catch
                            {
                                lResult = Brushes.Yellow;
                            }
                            break;
                        case E_CanisterLevelStatus.Alert:
                            try
                            {

                                // Same pattern as Warning, with Red as the fallback.
                                lResult = (Brush)Application.Current.FindResource("AlertColor");
                            }
                            catch
                            {
                                lResult = Brushes.Red;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            { }
            return lResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return null;
        }
    }

    public class PurgeAlarmStatusToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Highlights a purge alarm: a boxed true gives the "AlertColor" resource, or Red if that
        /// lookup or the Brush cast fails. False, null and non-bool values give Transparent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Brush lResult = Brushes.Transparent;
            try
            {
                if (value != null && 
                    value is bool &&
                    (bool)value == true)
                {
                    try
                    {
                        lResult = (Brush)Application.Current.FindResource("AlertColor");
                    }
                    catch
                    {
                        lResult = Brushes.Red;
                    }
                }
            }
            catch
            { }
            return lResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return null;
        }
    }

    /// <summary>
    /// Picks the user control for a popup from the runtime type of the bound view model and
    /// constructs it with that view model. A new control is built on each call, so a re-evaluated
    /// binding replaces the previous instance. Unknown types, null and an exception from a
    /// constructor give null.
    /// </summary>
    public class CanistersPopupVmToUcConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                object lRetVal = null;
                if(value != null)
                {
                    if(value is syriRo.ViewModels.TELREVEXSetCanistersAmountVM)
                    {
                        // The set-amount and fill-up view models both get FillCanisterUC; the
                        // control receives whichever view model matched.
                        lRetVal = new syriRo.UserControls.FillCanisterUC(value);
                    }
                    else if (value is syriRo.ViewModels.TELREVEXFillUpCanisterVM)
                    {
                        lRetVal = new syriRo.UserControls.FillCanisterUC(value);
                    }
                    else if(value is syriRo.ViewModels.XFFillUpCanisterVM)
                    {
                        lRetVal = new syriRo.UserControls.XFFillUpCanisterUC(value);
                    }
                    else if (value is syriRo.ViewModels.TELREVEXDispenseProductionPageHostVM)
                    {
                        lRetVal = new syriRo.UserControls.DispenseProductionUC(value);
                    }
                    else if(value is syriRo.ViewModels.TELREVEXChangeCanisterAssociationVM)
                    {
                        lRetVal = new syriRo.UserControls.ChangeCanisterAssociationUC(value);
                    }
                }
                return lRetVal;
            }
            catch
            {
                // A constructor failure is swallowed here and leaves the popup without content.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Multi-binding converter for the save command's icon: values[0] is an
    /// E_TELREVEXFillUpCanisterVMStatus and values[1] is a view model. Save shows "icSave". Every
    /// other status, named or not, depends on values[1], as the comment in the switch describes.
    /// Any other array length, or a values[0] of another type, gives null.
    /// </summary>
    public class FillUpSaveCommandImageConverter : IMultiValueConverter
    {
        private ILog _Log = null;

        public FillUpSaveCommandImageConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }
        
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Initialize return value
            object lReturn = null;
            try
            {
                // Exactly two values are needed. While bindings resolve, an element can still be
                // DependencyProperty.UnsetValue, which fails the type test and yields null.
                if (values != null
                    && values.Length == 2
                    && values[0] is syriRo.ViewModels.E_TELREVEXFillUpCanisterVMStatus)
                {
                    syriRo.ViewModels.E_TELREVEXFillUpCanisterVMStatus status = (syriRo.ViewModels.E_TELREVEXFillUpCanisterVMStatus)values[0];

                    switch (status)
                    {
                        // FillUpAll and FillUpSelected are named, but they share the default
                        // branch with every unlisted status.
                        case syriRo.ViewModels.E_TELREVEXFillUpCanisterVMStatus.FillUpAll:
                        case syriRo.ViewModels.E_TELREVEXFillUpCanisterVMStatus.FillUpSelected:
                        default:
                            // values[1] chooses between two icons: a TELREVEXSetCanistersAmountVM
                            // gives "icOk", and anything else, null included, gives "icAdd".
                            if (values[1] != null && values[1] is syriRo.ViewModels.TELREVEXSetCanistersAmountVM)
                            {
                                // Set "Ok"
                                lReturn = Application.Current.FindResource("icOk");
                            }
                            else
                            {
                                // Set "Add"
                                lReturn = Application.Current.FindResource("icAdd");
                            }
                            break;
                        // Save ignores values[1].
                        case syriRo.ViewModels.E_TELREVEXFillUpCanisterVMStatus.Save:
                              lReturn = Application.Current.FindResource("icSave");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A missing icon key makes FindResource throw; the exception is logged and the
                // result stays null.
                _Log.Error("Runtime error", e);
            }
            // Return result
            return lReturn;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class NextCommandMeaningToImageConverter : IValueConverter
    {
        private ILog _Log = null;

        public NextCommandMeaningToImageConverter()
        {
            // Uses the full type name including namespace as the logger name, while the other
            // converters here use only the class name.
            _Log = LogManager.GetLogger(this.GetType().ToString());
        }

        /// <summary>
        /// Forward and any unlisted value give "icForward", Redo gives "icRedo" and Save gives
        /// "icSave". Null or a value of another type gives null, as does a logged failed resource
        /// lookup.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object lReturn = null;
            try
            {
                if (value != null &&
                    value is syriRo.ViewModels.XFFillUpCanisterVM.E_NextCommandMeaning)
                {
                    syriRo.ViewModels.XFFillUpCanisterVM.E_NextCommandMeaning command = (syriRo.ViewModels.XFFillUpCanisterVM.E_NextCommandMeaning)value;
                    switch (command)
                    {
                        case syriRo.ViewModels.XFFillUpCanisterVM.E_NextCommandMeaning.Forward:
                        default:
                            lReturn = Application.Current.FindResource("icForward");
                            break;
                        case syriRo.ViewModels.XFFillUpCanisterVM.E_NextCommandMeaning.Redo:
                            lReturn = Application.Current.FindResource("icRedo");
                            break;
                        case syriRo.ViewModels.XFFillUpCanisterVM.E_NextCommandMeaning.Save:
                            lReturn = Application.Current.FindResource("icSave");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
            return lReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Shows a circuit's canister association number. 0 means no association and shows the
    /// NotAssociated resource text, and any other int shows its digits. Example: 3 gives "3" and -1
    /// gives "-1". Null or a non-int value gives null.
    /// </summary>
    public class CircuitCanisterAssociationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                object lReturn = null;
                if (value != null
                    && value is int)
                {
                    int association = (int)value;
                    if(association == 0)
                    {
                        lReturn = hSharedStringsPCL.Properties.Resources.NotAssociated;
                    }
                    else
                    {
                        lReturn = association.ToString();
                    }
                }
                return lReturn;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Builds a new ChangeCircuitAssociationUC around a TELREVEXChangeCircuitAssociationVM on each
    /// call. Any other value, null, or an exception from the constructor gives null.
    /// </summary>
    public class CircuitVmPopupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                object lReturn = null;
                if (value != null
                    && value is syriRo.ViewModels.TELREVEXChangeCircuitAssociationVM)
                {
                    lReturn = new syriRo.UserControls.ChangeCircuitAssociationUC(value);
                }
                return lReturn;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Chooses a foreground resource from two bools, values[0] available and values[1] isEnabled.
    /// Only available and not enabled gives "AlertColor", and every other pair keeps
    /// "IconStdColor". Example: (true, false) gives AlertColor, while (true, true), (false, false)
    /// and (false, true) keep IconStdColor.
    /// </summary>
    public class RecirculationEnabledForegroundMultiConverter : IMultiValueConverter
    {
        private ILog _Log = null;
        public RecirculationEnabledForegroundMultiConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The default is looked up before the try block, so an exception from this lookup is
            // not caught here and leaves Convert.
            object lReturn = Application.Current.FindResource("IconStdColor");;
            try
            {
                if (values != null && values.Length == 2)
                {
                    // Direct casts: a null or non-bool element, such as
                    // DependencyProperty.UnsetValue while bindings resolve, throws, is logged, and
                    // the default stays.
                    bool available = (bool)values[0];
                    bool isEnabled = (bool)values[1];
                    if (available == true
                        && isEnabled == false)
                    {
                        // If "AlertColor" is missing, the exception is logged and the earlier
                        // IconStdColor result is returned.
                        lReturn = Application.Current.FindResource("AlertColor");
                    }
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
            return lReturn;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws, so the multi-binding must be one-way.
            throw new NotImplementedException();
        }
    }
}
