using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using velveVex;
using System.Windows.Media;
using hDispenserInterfaces;
using syriRo.ViewModels;
using syriRo;
using System.Collections.ObjectModel;
using System.Windows;
using syriRo.Protocol;
using syriRo.UserControls;
using hSharedStringsPCL.Properties;

namespace syriRoUC
{
    /// <summary>
    /// A converter that takes in Boolean or E_AlarmStatus and returns an image Uri.
    /// </summary>
    public class BooleanOrAlmStatusToOnOffImageUriConverter : IValueConverter
    {
        /// <summary>
        /// Type Identifier
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanOrAlmStatusToOnOffImageUriConverter"/> class.
        /// </summary>
        public BooleanOrAlmStatusToOnOffImageUriConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Converts a Boolean or E_AlarmStatus value to an image Uri.
        /// </summary>
        /// <param name="pValue">The value to translate.</param>
        /// <param name="pTargetType">Type of the target.</param>
        /// <param name="pParameter">The parameter.</param>
        /// <param name="pCulture">The culture.</param>
        /// <returns>
        /// Image Uri
        /// </returns>
        public object Convert(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
        {
            Uri retVal = null;

            try
            {
                // Null and any other value type fall through to false and show the Off image.
                bool isOn = false;

                if (pValue is Boolean)
                {
                    isOn = (bool)pValue;
                }
                else if (pValue is Boolean?)
                {
                    Boolean? convertedValue = (Boolean?)pValue;

                    isOn = convertedValue.HasValue && convertedValue.Value;
                }
                else if (pValue is E_AlarmStatus)
                {
                    isOn = (E_AlarmStatus)pValue == E_AlarmStatus.Activated;
                }

                retVal = new Uri(isOn ? "../Images/On.png" : "../Images/Off.png", UriKind.Relative);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // On error the source is null, so no image is shown.
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="pValue">The value that is produced by the binding target.</param>
        /// <param name="pTargetType">The type to convert to.</param>
        /// <param name="pParameter">The converter parameter to use.</param>
        /// <param name="pCulture">The culture to use in the converter.</param>
        /// <returns>
        /// Always false.
        /// </returns>
        public object ConvertBack(object pValue, Type pTargetType, object pParameter, System.Globalization.CultureInfo pCulture)
        {
            // Whatever image is shown, a two-way binding would write false back to the source.
            return false;
        }
    }

    /// <summary>
    /// A converter that takes in an enum value and translates the fulll content
    /// </summary>
    public class AlarmTypeToTranslatedStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string localized = null;

            if (value != null && value is E_AlarmType)
            {
                switch ((E_AlarmType)value)
                {
                    // Hardware alarms get no label, the same as null or any type not listed, so
                    // the result is null.
                    case E_AlarmType.Hardware:
                        break;

                    case E_AlarmType.Information:
                        localized = Resources.Information;
                        break;

                    case E_AlarmType.Advise:
                        localized = Resources.Advise;
                        break;

                    case E_AlarmType.Critical:
                        localized = Resources.Critical;
                        break;

                    default:
                        break;
                }
            }

            return localized;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="language">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return null;
        }
    }

    /// <summary>
    /// A converter that takes in a bool value, and outputs the corresponding image
    /// </summary>
    public class AlarmIsBlockingImageConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object returnValue = null;

            if (value != null && value is bool)
            {
                // FindResource throws when a key is missing and nothing here catches it, so icLock
                // and icRemove must exist in the application resources. A null or non-bool value
                // returns null.
                returnValue = (bool)value 
                    ? Application.Current.FindResource("icLock")
                    : Application.Current.FindResource("icRemove");
            }

            return returnValue;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="language">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return null;
        }
    }

    /// <summary>
    /// A converter that takes in an E_CapStatus value and returns the Cap Diagram Image
    /// </summary>
    public class CapStatusToUriConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Uri returnValue = null;

            if (value != null)
            {
                // Plain int values are accepted and cast to E_CapStatus. Any other type, or null,
                // returns null.
                if (value is E_CapStatus || value is int)
                {
                    switch ((E_CapStatus)value)
                    {
                        // The default shares the Closed branch, so a number with no named status
                        // shows the closed cap.
                        default:
                        case E_CapStatus.Closed:
                            returnValue = new Uri("../Images/CapClosed.png", UriKind.Relative);
                            break;

                        case E_CapStatus.Opening:
                            returnValue = new Uri("../Images/CapOpening.gif", UriKind.Relative);
                            break;

                        case E_CapStatus.Closing:
                            returnValue = new Uri("../Images/CapClosing.gif", UriKind.Relative);
                            break;

                        case E_CapStatus.Opened:
                            returnValue = new Uri("../Images/CapOpened.png", UriKind.Relative);
                            break;

                        case E_CapStatus.MiddlePosition:
                            returnValue = new Uri("../Images/CapMiddlePosition.png", UriKind.Relative);
                            break;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="language">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return null;
        }
    }

    /// <summary>
    /// A converter that takes in an E_AlarmStatus value and returns the alarm image
    /// </summary>
    public class StatusToImageConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ILog _Log = LogManager.GetLogger(this.GetType().Name);

            object returnValue = null;

            try
            {
                ///We receive the alarm status as a string. We need to parse it.
                E_AlarmStatus status = (E_AlarmStatus)Enum.Parse(typeof(E_AlarmStatus), value.ToString());

                // Parsing value.ToString() lets the binding pass either the enum or its name.
                // Disactivated and WaitingPickup share the reset icon, and any status not listed
                // returns null.
                switch (status)
                {
                    case E_AlarmStatus.Disactivated:
                    case E_AlarmStatus.WaitingPickup:
                        returnValue = Application.Current.FindResource("icReset");
                        break;

                    case E_AlarmStatus.Acknowledged:
                        returnValue = Application.Current.FindResource("icOk");
                        break;

                    case E_AlarmStatus.Activated:
                        returnValue = Application.Current.FindResource("icWarning");
                        break;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A converter that takes in an E_DispenserMode value and translates the fulll content
    /// </summary>
    public class DispenserStatusTranslatedConverter : IValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="DispenserStatusTranslatedConverter"/> class.
        /// </summary>
        public DispenserStatusTranslatedConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starting from an empty string means null, a non-mode value and Unknown all show
            // empty text rather than null.
            string translatedValue = "";

            try
            {
                if (value != null && value is E_DispenserMode)
                {
                    switch ((E_DispenserMode)value)
                    {
                        case E_DispenserMode.Unknown:
                            break;

                        case E_DispenserMode.StandBy:
                        // Any mode value not named here is shown as StandBy.
                        default:
                            translatedValue = Resources.StandBy;
                            break;

                        case E_DispenserMode.Maintenance:
                            translatedValue = Resources.Maintenance;
                            break;

                        case E_DispenserMode.Dispensing:
                            translatedValue = Resources.Dispensing;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return translatedValue;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// A converter that defines the background color of the alarms datagrid row
    /// </summary>
    public class ListViewItemToColorBrushConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An alarm that is off, or that is on with a type not handled below, keeps WhiteSmoke.
            SolidColorBrush colorBrush = new SolidColorBrush(System.Windows.Media.Colors.WhiteSmoke);

            try
            {
                // The binding must pass the DataGridRow itself, not its item; the alarm is read
                // from the row's DataContext.
                IAlarmEvent itemAlarm = ((System.Windows.Controls.DataGridRow)value).DataContext as IAlarmEvent;

                if (itemAlarm.IsOn)
                {
                    switch (itemAlarm.Type)
                    {
                        //Hardware blocking alarms are DarkGray
                        case E_AlarmType.Hardware:
                            // This color applies whatever the alarm's status is.
                            colorBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
                            break;

                        case E_AlarmType.Information:
                            colorBrush = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                            break;

                        case E_AlarmType.Advise:
                            //If the status is activated, the alarm is orange, otherwise, it is yellow.
                            if (itemAlarm.Status == E_AlarmStatus.Activated)
                            {
                                colorBrush = new SolidColorBrush(System.Windows.Media.Colors.OrangeRed);
                            }
                            else
                            {
                                colorBrush = new SolidColorBrush(System.Windows.Media.Colors.SandyBrown);
                            }
                            break;

                        case E_AlarmType.Critical:
                            //If the status is activated, the alarm is red, otherwise, it is coral.
                            if (itemAlarm.Status == E_AlarmStatus.Activated)
                            {
                                colorBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                            }
                            else
                            {
                                colorBrush = new SolidColorBrush(System.Windows.Media.Colors.Tomato);
                            }
                            break;

                        default:
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // A value that is not a DataGridRow, or a row whose DataContext is not an
                // IAlarmEvent, throws and lands here, giving a transparent row.
                colorBrush = new SolidColorBrush(Colors.Transparent);
            }

            return colorBrush;
        } 

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <exception cref="System.NotSupportedException">Convert back not supported</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows the ignore-component option only where the dispenser's user settings allow it for that
    /// kind of can.
    /// </summary>
    public class IgnoreComponentVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="IgnoreComponentVisibilityConverter"/> class.
        /// </summary>
        public IgnoreComponentVisibilityConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object returnValue = null;

            try
            {
                // A null value returns null rather than Collapsed.
                if(value != null)
                {
                    bool IsOptionAvailable = false;

                    if (value is IDispensingCan)
                    {
                        IDispensingCan can = value as IDispensingCan;

                        if (can.CurrentDevice != null)
                        {
                            // Only SAETPCPRev1Dispenser devices are read here. Any other device, a
                            // missing settings chain, or a value that is not a can leaves the
                            // option Collapsed.
                            syriRo.Dispenser.SAETPCPRev1Dispenser dispenser = can.CurrentDevice as syriRo.Dispenser.SAETPCPRev1Dispenser;

                            if(dispenser?.UserAvailableOperationsManagement?.DispensingAvailableOperations != null)
                            {
                                // Purge cans read the purge flag; every other can reads the
                                // standard-dispense flag.
                                if(can is syriRo.Dispenser.TELREVEXPurgeDispensingCan)
                                {
                                    IsOptionAvailable = dispenser.UserAvailableOperationsManagement.DispensingAvailableOperations.IgnoreComponentInPurgeDispense;
                                }
                                else
                                {
                                    IsOptionAvailable = dispenser.UserAvailableOperationsManagement.DispensingAvailableOperations.IgnoreComponentInStandardDispense;
                                }
                            }
                        }
                    }

                    returnValue = IsOptionAvailable ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Picks the view for the place-can and dispense-can steps from the current view model.
    /// </summary>
    public class DispenseProductionVmToUcConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                object uc = null;

                if (value != null)
                {
                    // Each conversion creates a new user control around the view model. Any other
                    // view model type gives null, so nothing is shown.
                    if (value is TELREVEXPlaceCanVM)
                    {
                        uc = new PlaceCanUC(value);
                    }
                    else if (value is TELREVEXDispenseCanVM)
                    {
                        uc = new DispenseCanUC(value);
                    }
                }

                return uc;
            }
            catch
            {
                // A control constructor that throws also yields null, and nothing is logged.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Picks the view for the dispensing, remove-can and dispense-failed steps from the current
    /// view model.
    /// </summary>
    public class DispenseCanViewModelToUCConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                object uc = null;

                if (value != null)
                {
                    // The first matching type wins. Any other type gives null and nothing is
                    // shown.
                    if (value is TELREVEXDispensingVM)
                    {
                        uc = new DispensingUC(value);
                    }
                    else if (value is TELREVEXRemoveCanVM)
                    {
                        uc = new RemoveCanUC(value);
                    }
                    else if (value is TELREVEXDispenseFailedVM)
                    {
                        uc = new DispenseFailedUC(value);
                    }
                }

                return uc;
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
    /// Title of a can item's expander: the colorant code and description of its first available
    /// canister.
    /// </summary>
    public class CanAvailableCanistersExpanderTitleConverter :IValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="CanAvailableCanistersExpanderTitleConverter"/> class.
        /// </summary>
        public CanAvailableCanistersExpanderTitleConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object returnValue = null;

            try
            {
                if (value != null && value is hDispensingCanItem)
                {
                    try
                    {
                        hDispensingCanItem itemVM = value as hDispensingCanItem;

                        // Example: code "W01" and description "White" give "W01 - White". With no
                        // available canisters, the title stays null.
                        if (itemVM.AvailableCanisters != null && itemVM.AvailableCanisters.Count() > 0)
                        {
                            ICanisterAssociation association = itemVM.AvailableCanisters.ElementAt(0).Association;
                            returnValue = association.ColorantCode + " - " + association.ColorantDescription;
                        }
                    }
                    catch(Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                        // An error while reading the first canister, such as a null Association,
                        // gives an empty title instead of null.
                        returnValue = "";                        
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Checks if the current can item correspond to a dispensable colorant.
        /// </summary>
        /// <param name="pCanItem">The current can item.</param>
        private bool IsColorantDispensable(hDispensingCanItem pCanItem)
        {
            bool isDispensable = true;

            try
            {
                if(pCanItem.DispenseExternally)
                {
                    isDispensable = true;
                }
                else
                {
                    isDispensable = pCanItem.CurrentPrepareCanToDispenseResult != E_PrepareCanToDispenseResult.Error
                                && pCanItem.CurrentPrepareCanToDispenseResult != E_PrepareCanToDispenseResult.ItemNotManaged;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                isDispensable = false;
            }

            return isDispensable;
        }
    }

    /// <summary>
    /// From all canister view models, picks those whose Parent is in the given list of canisters to
    /// display.
    /// </summary>
    public class AvailableCanistersExpanderConverter : IMultiValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="AvailableCanistersExpanderConverter"/> class.
        /// </summary>
        public AvailableCanistersExpanderConverter()
        {
            _Log = LogManager.GetLogger(this.GetType().ToString());
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<TELREVEXCanisterVM> returnValue = null;

            try
            {
                // Expects exactly two values: the canisters view model, then the canisters to
                // show. Anything else returns null.
                if(values != null && values.Length == 2)
                {
                    if(values[0] != null && values[1]!= null)
                    {
                        if(values[0] is TELREVEXCanistersVM && values[1] is IEnumerable<ICanister>)
                        {
                            TELREVEXCanistersVM allCananistersVM = (TELREVEXCanistersVM)values[0];
                            IEnumerable<ICanister> viewToDisplayCanister = (IEnumerable<ICanister>)values[1];

                            returnValue = new List<TELREVEXCanisterVM>();

                            // Output order follows allCananistersVM.Canisters, not the display
                            // list. The Contains check stops a view model from being added twice
                            // when the display list holds the same canister more than once. The
                            // nested loops make one comparison per pair.
                            foreach (TELREVEXCanisterVM canister in allCananistersVM.Canisters)
                            {
                                foreach (ICanister viewItem in viewToDisplayCanister)
                                {
                                    if(canister.Parent.Equals(viewItem) && !returnValue.Contains(canister))
                                    {
                                        returnValue.Add(canister);
                                    }
                                }
                            }                        
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The list is created before the loops, so an exception thrown mid-loop still
                // returns the canisters added so far.
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    
    /// <summary>
    /// Builds the list of a can's items for the expander, with problem items first and, when asked,
    /// without the items that are Ok.
    /// </summary>
    public class CanCanistersInExpanderConverter : IMultiValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="CanCanistersInExpanderConverter"/> class.
        /// </summary>
        public CanCanistersInExpanderConverter()
        {
            _Log = LogManager.GetLogger(this.GetType().ToString());
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<IDispensingCanItem> returnValue = null;

            try
            {
                if (values != null && values.Length == 2)
                {
                    if (values[0] != null && values[1] != null)
                    {
                        // values[0] must be the can and values[1] the filter flag. Any other shape
                        // returns null, and the target then has no items.
                        if (values[0] is hDispensingCan && values[1] is bool)
                        {
                            hDispensingCan can = (hDispensingCan)values[0];
                            bool myFilterRequired = (bool)values[1];

                            // A new collection is built on every conversion, so the target gets a
                            // fresh instance whenever either bound value changes.
                            returnValue = new ObservableCollection<IDispensingCanItem>();

                            // Items are sorted by GetSortOrder before filtering. OrderBy is
                            // stable, so items with the same key keep the can's own order. With
                            // the flag true, only items whose result is not Ok remain; with it
                            // false, the Where test only checks the item against null. Example:
                            // results Ok, Error, Warning, ItemNotManaged get keys 5, 1, 2, 0 and
                            // show as ItemNotManaged, Error, Warning, Ok. With the flag true, the
                            // Ok item is dropped.
                            foreach (IDispensingCanItem item in can.OrderBy(item => GetSortOrder(item)).Where(item => myFilterRequired == true ? item.CurrentPrepareCanToDispenseResult != E_PrepareCanToDispenseResult.Ok : item != null))
                            {
                                returnValue.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Gets the display order of a can item according to its prepare result.
        /// </summary>
        /// <param name="pItem">The can item.</param>
        private static int GetSortOrder(IDispensingCanItem pItem)
        {
            // Lower keys sort first, so items that cannot be dispensed lead: ItemNotManaged 0,
            // then Error 1. Warning 2, NotDefined 3 and any other result 4 follow, and Ok 5 comes
            // last. Every case assigns a value, so the -1 start is always replaced.
            int order = -1;

            switch (pItem.CurrentPrepareCanToDispenseResult)
            {
                case E_PrepareCanToDispenseResult.Ok:
                    order = 5;
                    break;

                case E_PrepareCanToDispenseResult.Warning:
                    order = 2;
                    break;

                case E_PrepareCanToDispenseResult.Error:
                    order = 1;
                    break;

                case E_PrepareCanToDispenseResult.ItemNotManaged:
                    order = 0;
                    break;

                case E_PrepareCanToDispenseResult.NotDefined:
                    order = 3;
                    break;

                default:
                    order = 4;
                    break;
            }

            return order;
        }
    }

    /// <summary>
    /// One converter drives three expander properties, and ConverterParameter selects which one.
    /// </summary>
    public class CanAvailableCanistersExpanderContentConverter : IMultiValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="CanAvailableCanistersExpanderContentConverter"/> class.
        /// </summary>
        public CanAvailableCanistersExpanderContentConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object returnValue = null;

            try
            {
                // values[0] must be the DispenseExternally flag and values[1] the prepare result.
                // The direct casts throw when a value is missing or unset, for instance
                // DependencyProperty.UnsetValue while the binding resolves. The exception is
                // logged and null is returned.
                if (values != null && values.Count() == 2)
                {
                    bool dispenseExternally = (bool)values[0];
                    E_PrepareCanToDispenseResult prepareResult = (E_PrepareCanToDispenseResult)values[1];

                    // The parameter must be given. "0" yields true when the colorant cannot be
                    // dispensed. "1" yields a green brush when it can and a red one when it
                    // cannot. "2" yields true whenever the result is not Ok. Any other parameter
                    // returns null.
                    string type = parameter.ToString();

                    switch (type)
                    {
                        case "0":
                            returnValue = !IsColorantDispensable(dispenseExternally, prepareResult);
                            break;

                        case "1":
                            SolidColorBrush colorBrush = new SolidColorBrush(Colors.Red);

                            if (IsColorantDispensable(dispenseExternally, prepareResult))
                            {
                                colorBrush = new SolidColorBrush(Colors.Green);
                            }

                            returnValue = colorBrush;
                            break;

                        // This case ignores the external flag, so an externally dispensed colorant
                        // with a Warning still yields true.
                        case "2":
                            returnValue = prepareResult != E_PrepareCanToDispenseResult.Ok;
                            break;
                    }             
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Checks if the can is dispensable or not.
        /// </summary>
        /// <param name="pDispenseExternally">Whether the colorant is dispensed externally.</param>
        /// <param name="pPrepareResult">The prepare to dispense result.</param>
        private bool IsColorantDispensable(bool pDispenseExternally, E_PrepareCanToDispenseResult pPrepareResult)
        {
            // An externally dispensed colorant always counts as dispensable. Otherwise only Error
            // and ItemNotManaged block it; Warning, NotDefined and Ok all pass.
            bool isDispensable = true;

            try
            {
                if (pDispenseExternally)
                {
                    isDispensable = true;
                }
                else
                {
                    isDispensable = pPrepareResult != E_PrepareCanToDispenseResult.Error && pPrepareResult != E_PrepareCanToDispenseResult.ItemNotManaged;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                isDispensable = false;
            }

            return isDispensable;
        }
    }

    /// <summary>
    /// A converter that takes in an E_PrepareCanToDispenseResult value and returns a SolidColorBrush 
    /// </summary>
    public class CanPrepareToDispenseResultToSolidColorBrushConverter: IValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="CanPrepareToDispenseResultToSolidColorBrushConverter"/> class.
        /// </summary>
        public CanPrepareToDispenseResultToSolidColorBrushConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Red is the default, so null, a value that is not a prepare result, and every result
            // other than Ok all show red.
            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Colors.Red);

            try
            {
                if (value != null && value is E_PrepareCanToDispenseResult)
                {
                    E_PrepareCanToDispenseResult result = (E_PrepareCanToDispenseResult)value;

                    if (result == E_PrepareCanToDispenseResult.Ok)
                    {
                        brush = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Background of a canister expander: LightGray while checked, and transparent when unchecked
    /// or when the value is not a bool.
    /// </summary>
    public class AvailableCanistersExpanderBackGroundConverter : IValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="AvailableCanistersExpanderBackGroundConverter"/> class.
        /// </summary>
        public AvailableCanistersExpanderBackGroundConverter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);

            try
            {
                if (value != null && value is bool)
                {
                    bool isChecked = (bool)value;

                    if(isChecked)
                    {
                        brush = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Chooses the status icon of one can item from the item's own status, the item itself and the
    /// status of its can.
    /// </summary>
    public class CanItemStatusToImageMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Type identifier.
        /// </summary>
        private ILog _Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="CanItemStatusToImageMultiConverter"/> class.
        /// </summary>
        public CanItemStatusToImageMultiConverter()
        {
            _Log = LogManager.GetLogger(GetType().ToString());
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object returnValue = null;

            try
            {
                if (values != null && values.Count() > 0)
                {
                    // These defaults mean an item that never reaches the finished-can check shows
                    // icOk for Dispensed, icDown for ReadyToBeDispense, and no icon for the Finish
                    // states.
                    bool isInTolerance = true;
                    bool isDispense = false;
                    bool dispenseExternally = false;

                    // values[0] must be the item status, or no icon is returned. values[1] is the
                    // item and values[2] the status of its can.
                    if (values[0] != null && values[0] is E_DispensingCanItemStatus)
                    {
                        E_DispensingCanItemStatus ChildItemStatus = (E_DispensingCanItemStatus)values[0];
                        IDispensingCanItem CurrentItem = null;

                        if (values[1] != null && values[1] is hDispensingCanItem)
                        {
                            CurrentItem = values[1] as IDispensingCanItem;
                            // This is read before the purge check, so purge items still show
                            // icExcluded when dispensed externally.
                            dispenseExternally = CurrentItem.DispenseExternally;

                            //That is to allow the exception in the purge can item since it has different plotting and logic on screen.
                            if (!(values[1] is syriRo.Dispenser.TELREVEXPurgeDispensingCanItem))
                            {
                                // Stand_By is not in the finished list below. So when values[2] is
                                // missing or is not a can status, the item counts as not yet
                                // dispensed.
                                E_DispensingCanStatus canStatus = E_DispensingCanStatus.Stand_By;

                                try
                                {
                                    //The canister doesn't get the can status
                                    canStatus = (E_DispensingCanStatus)values[2];
                                }
                                catch { }

                                if (CurrentItem.Parent != null)
                                {
                                    // Tolerance is read from the item only after the can itself
                                    // has reached one of these end states and the item has a
                                    // parent. Before that, the icon never shows a tolerance
                                    // warning.
                                    if (canStatus == E_DispensingCanStatus.Finish_Ok
                                        || canStatus == E_DispensingCanStatus.Finish_Minus
                                        || canStatus == E_DispensingCanStatus.Finish_Minus_Adjust
                                        || canStatus == E_DispensingCanStatus.Finish_Empty
                                        || canStatus == E_DispensingCanStatus.Finish_Empty_Minus
                                        || canStatus == E_DispensingCanStatus.Finish_Empty_Minus_Adjust
                                        || canStatus == E_DispensingCanStatus.Finish_Plus
                                        || canStatus == E_DispensingCanStatus.Finish_Plus_Adjust
                                        || canStatus == E_DispensingCanStatus.Remained_More_Colorant
                                    )
                                    {
                                        isDispense = true;
                                        isInTolerance = CurrentItem.IsInTolerance;
                                    }
                                }
                            }
                        }

                        switch (ChildItemStatus)
                        {
                            case E_DispensingCanItemStatus.NotReady:
                            case E_DispensingCanItemStatus.ReadyToDispenseNext:
                            // Any status not named elsewhere gets the waiting icon, or icExcluded
                            // when the colorant is dispensed externally.
                            default:
                                if (dispenseExternally)
                                {
                                    returnValue = Application.Current.FindResource("icExcluded");
                                }
                                else
                                {
                                    returnValue = Application.Current.FindResource("icWait");
                                }

                                break;

                            // ReadyToBeDispense shows icDown until the can has finished. After
                            // that it shows the tolerance result.
                            case E_DispensingCanItemStatus.ReadyToBeDispense:
                                if (isDispense)
                                {
                                    if (isInTolerance)
                                    {
                                        returnValue = Application.Current.FindResource("icOk");
                                    }
                                    else
                                    {
                                        returnValue = Application.Current.FindResource("icWarning");
                                    }
                                }
                                else
                                {
                                    returnValue = Application.Current.FindResource("icDown");
                                }

                                break;

                            // Dispensed does not look at isDispense and shows the tolerance result
                            // directly.
                            case E_DispensingCanItemStatus.Dispensed:
                                if (isInTolerance)
                                {
                                    returnValue = Application.Current.FindResource("icOk");
                                }
                                else
                                {
                                    returnValue = Application.Current.FindResource("icWarning");
                                }

                                break;

                            case E_DispensingCanItemStatus.Finish_Ok:
                            case E_DispensingCanItemStatus.Finish_Minus:
                            case E_DispensingCanItemStatus.Finish_Minus_Adjust:
                            case E_DispensingCanItemStatus.Finsih_Plus:
                            case E_DispensingCanItemStatus.Finsih_Plus_Adjust:
                            case E_DispensingCanItemStatus.Finish_Empty:
                            case E_DispensingCanItemStatus.Finish_Empty_Minus:
                            case E_DispensingCanItemStatus.Finish_Empty_Minus_Adjust:
                                // The Finish states show an icon only after the can has finished.
                                // Until then the value stays null and no icon is shown.
                                if (isDispense)
                                {
                                    if (isInTolerance)
                                    {
                                        returnValue = Application.Current.FindResource("icOk");
                                    }
                                    else
                                    {
                                        returnValue = Application.Current.FindResource("icWarning");
                                    }
                                }
                                break;

                            case E_DispensingCanItemStatus.FillUpCan:
                                returnValue = Application.Current.FindResource("icFillUp");
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a resource key that is not found, is logged and leaves
                // the image null.
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
