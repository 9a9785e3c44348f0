using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace hUnitConverter
{
    #region Enumerations

    /// <summary>
    /// Defines how the weight of a block is calculated.
    /// </summary>
    public enum E_BlockWeightType
    {
        /// <summary>
        /// The weight of the block is its absolute weight.
        /// </summary>
        Absolute = 0,

        /// <summary>
        /// The weight of the block is a fraction of the previous block.
        /// </summary>
        PreviousBlockFraction = 1,

        /// <summary>
        /// The weight of the block is a fraction of the first block.
        /// </summary>
        FirstBlockFraction = 2,
    }

    /// <summary>
    /// Defines the mode used to set the number of a unit.
    /// </summary>
    public enum E_UnitSetNumberMode
    {
        /// <summary>
        /// No mode has been set yet.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The number has been set directly.
        /// </summary>
        Direct = 1,

        /// <summary>
        /// The number has been set by volume.
        /// </summary>
        ByVolume = 2,

        /// <summary>
        /// The number has been set by weight.
        /// </summary>
        ByWeight = 3,
    }

    #endregion

    #region Interfaces

    #region IUnitBlockSettings

    /// <summary>
    /// Provides the settings of an <see cref="hUnitConverter.IUnitBlock"/> object.<br />
    /// The data provided by this interface is the basis of the procedural logic defined in the <see cref="hUnitConverter.IUnitBlock"/> interface.
    /// </summary>
    public interface IUnitBlockSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the <see cref="hUnitConverter.IUnit"/> object that contains the actual object.
        /// </summary>
        /// <value>A <see cref="hUnitConverter.IUnit"/> object or null</value>
        /// <returns>The container <see cref="hUnitConverter.IUnit"/> object.</returns>
        IUnit Parent
        {
            // The value may be null, and a block with no parent has a NumberSpecificWeight of
            // zero.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value that defines the calculation mode of the weight value (<see cref="hUnitConverter.IUnitBlockSettings.ActualBlockWeight"/> property).
        /// </summary>
        /// <value>A member of <see cref="hUnitConverter.E_BlockWeightType"/> enumeration.</value>
        /// <returns>A member of <see cref="hUnitConverter.E_BlockWeightType"/> enumeration.</returns>
        E_BlockWeightType BlockWeightType
        {
            // The chosen type decides whether ActualBlockWeight comes from AbsoluteBlockWeight or
            // from RelativeBlockWeightFraction.
            get;
            set;
        }

        /// <summary>
        /// Gets the effective weight of this block.
        /// </summary>
        /// <value>A <see cref="System.Double"/>.</value>
        /// <returns>The effective weight defined by the <see cref="hUnitConverter.IUnitBlockSettings.AbsoluteBlockWeight"/> and
        /// <see cref="hUnitConverter.IUnitBlockSettings.RelativeBlockWeightFraction"/> values depending on the <see cref="BlockWeightType"/>.</returns>
        double ActualBlockWeight
        {
            // This is derived from AbsoluteBlockWeight, RelativeBlockWeightFraction and
            // BlockWeightType, so it has no setter and changes when any of them does.
            get;
        }

        /// <summary>
        /// Gets the resolution of this block.
        /// </summary>
        /// <value>A <see cref="System.Double"/>.</value>
        /// <returns>The resolution of this block calculated by the <see cref="ActualBlockWeight"/> and the <see cref="MaxDigits"/>.</returns>
        double Resolution
        {
            // The resolution is derived from ActualBlockWeight together with MaxDigits, so
            // changing either one changes the smallest step that can be shown.
            get;
        }

        /// <summary>
        /// Gets or sets the absolute weight of this bloc kused to the calculation priss defined by the <see cref="ActualBlockWeight"/> property.<br />
        /// This value is used when this block is in an integer-block, for example.
        /// </summary>
        /// <value>A <see cref="System.Double"/>.</value>
        /// <returns>The absolute weight of the block.</returns>
        double AbsoluteBlockWeight
        {
            // This is the weight used by integer blocks; for a fractional block it is not the
            // value that ActualBlockWeight returns.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the relative weight of this bloc kused to the calculation priss defined by the <see cref="ActualBlockWeight"/> property.<br />
        /// This value is used when this block is in an fraction-block, for example.
        /// </summary>
        /// <value>A <see cref="System.Double"/>.</value>
        /// <returns>The relative weight of the block.</returns>
        double RelativeBlockWeightFraction
        {
            // This is the weight used by fraction blocks, taken relative to either the previous
            // block or the first block, as BlockWeightType selects.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the symbol of this block (kg)
        /// </summary>
        /// <value>A <see cref="System.String"/> object.</value>
        /// <returns>The symbol configured in this block.</returns>
        string Symbol
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating if Zero values for this block are visibly or not.<br />
        /// To avoid display a zero value for the block you must set this property to 'true', otherwise this block will be allways visible.
        /// </summary>
        /// <value>A <see cref="System.Boolean"/></value>
        /// <returns><c>true</c> if this block is visibly even when its effective value is zero (0); otherwise, <c>false</c>.</returns>
        bool ViewZero
        {
            // Set this to true to hide the block when its value is zero; otherwise the block is
            // always shown.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the minimum decimal places of the block.
        /// </summary>
        /// <value>A <see cref="System.Int32"/></value>
        /// <returns>The decimal places value.</returns>
        int MinDigits
        {
            // This sets the fewest decimal places shown and only affects display; the resolution
            // is taken from MaxDigits.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the maximum decimal places of the block.<br />
        /// This property is used to calculate the resolution of the block.
        /// </summary>
        /// <value>A <see cref="System.Int32"/></value>
        /// <returns>The decimal places value.</returns>
        int MaxDigits
        {
            // This is the upper bound on decimal places and also feeds Resolution, so lowering it
            // makes the steps of the block coarser.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the round value to round the calculated values.
        /// </summary>
        /// <value>A <see cref="System.Double"/> number.</value>
        /// <returns>The value used to round the ViewNumbers.</returns>
        double RoundTo
        {
            // This sets the step that calculated view numbers are rounded to.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets if the block will be refreseshed or not when the <see cref="hUnitConverter.IUnitBlockSettings"/> properties changes.<br />
        /// This interface implements the INotifyPropertyChanged event.
        /// </summary>
        /// <value>
        ///   <c>true</c> if automatic refresh will be performed; otherwise, <c>false</c>.
        /// </value>
        bool LockingSettingsAutomaticRefresh
        {
            // While this is true, settings changes do not recalculate the block, so
            // RefreshSettings has to be called by hand after unlocking.
            get;
            set;
        }

        /// <summary>
        /// Locks the automatic refresh of the values.
        /// </summary>
        void LockSettingsAutomaticRefresh();

        /// <summary>
        /// Unlocks the automatic refresh of the values.
        /// </summary>
        /// <param name="pPerformRefresh">if set to <c>true</c> a refresh operation will be performed.</param>
        void UnlockSettingsAutomaticRefresh(bool pPerformRefresh);

        /// <summary>
        /// Refreshes (recalculates) the settings of the block.<br />
        /// Using this function manually makes you to unlock the automatic update of the settings and give you the reponsibility
        /// to manually refresh the unit settings by calling this function manually.
        /// </summary>
        /// <remarks>
        /// This method must be called manually if you have locked (<see cref="IUnitBlock.LockingValuesAutomaticRefresh"/> = true) the automatic
        /// value update. You can lock the value by using the <see cref="IUnitBlock.LockValuesAutomaticRefresh"/> method.
        /// </remarks>
        void RefreshSettings();
    }
    #endregion

    #region IUnitBlock

    /// <summary>
    /// Provides the data to handle a single part of a <see cref="IUnit"/> object.<br />
    /// This interface is the basic block of a <see cref="IUnit"/> object, which is used to handle one part o the unit; for example 'kg' (kilogram)
    /// itself which would be a <see cref="IUnitBlock"/> or the 'g' (gram) part, of a 'hg' (hectogram) conversion. 
    /// </summary>
    public interface IUnitBlock : IUnitBlockSettings
    {
        /// <summary>
        /// Gets or sets the number value of this block in the last defined mode in the <see cref="IUnit"/> (<see cref="hUnitConverter.IUnit.LastSetNumberMode"/>).
        /// </summary>
        /// <value>A <see cref="System.Double"/> value.</value>
        /// <returns>The <see cref="System.Double"/> number.</returns>
        double Number
        {
            get;
            // The meaning of this value follows the LastSetNumberMode of the parent unit: a plain
            // number, a volume or a weight.
            set;
        }

        /// <summary>
        /// Gets or sets the number value of this block in volume mode.
        /// </summary>
        /// <value> A <see cref="System.Double"/> </value>
        /// <returns>The <see cref="System.Double"/> number.</returns>
        double NumberVolume
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number value of this block in weight mode.
        /// </summary>
        /// <value> A <see cref="System.Double"/> </value>
        double NumberWeight
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the inernal calculated specific-weight of this block resulted of: 'NumberWeight/NumberVolume' if the <see cref="hUnitConverter.IUnitBlockSettings.Parent"/>
        /// is defined; otherwise '0'.
        /// </summary>
        double NumberSpecificWeight
        {
            // This equals NumberWeight divided by NumberVolume when a parent is set, and 0
            // otherwise; for example, weight 10 over volume 4 gives 2.5.
            get;
        }

        /// <summary>
        /// Gets or sets the full string value of the number, to define number values bigger than <see cref="double.MaxValue"/>.
        /// </summary>
        /// <value>A <see cref="System.String"/> object.</value>
        /// <returns>The <see cref="System.String"/> representation of the number.</returns>
        string ViewFullString
        {
            get;
            // This holds numbers beyond the double range as text, so it is not limited by
            // double.MaxValue.
            set;
        }

        /// <summary>
        /// Gets or sets the double-precision floating point value representation of this bloc number.
        /// </summary>
        /// <value>A <see cref="System.Double"/> object.</value>
        /// <returns>The double-precision floating point value of the number.</returns>
        double ViewNumber
        {
            get;
            // This is the double form of the block number, and ViewNumberString is its text form.
            set;
        }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="ViewNumber"/> property.
        /// </summary>
        /// <value>A <see cref="System.String"/> object.</value>
        /// <returns>The <see cref="System.String"/> representation of the number that will be displayed to the application.</returns>
        string ViewNumberString
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the string representation of the value converted to weight.<br />
        /// This value becomes valid only when <see cref="NumberWeight"/> andthe <see cref="NumberVolume"/> properties are defined.
        /// </summary>
        /// <value>A <see cref="System.Double"/> number.</value>
        /// <returns>The <see cref="System.Double"/> number referered to the weight that represents all the value in this block and the previous block/s.</returns>
        double ViewNumberWeight
        {
            // This only becomes valid once both NumberWeight and NumberVolume are defined, and it
            // covers this block together with the blocks before it.
            get;
        }

        /// <summary>
        /// Gets the string representation of the value of the non-integer value in weight; in other words, the fractional part.<br />
        /// This value becomes valid only when <see cref="NumberWeight"/> and the <see cref="NumberVolume"/> properties are defined.
        /// </summary>
        /// <value>A <see cref="System.Double"/> number.</value>
        /// <returns>The <see cref="System.Double"/> representation referred to the fractional part in weight of the weight represented in this block.</returns>
        double ViewNumberRest
        {
            // This is the fractional remainder of the weight in this block, and it is valid only
            // when both weight and volume are defined.
            get;
        }

        /// <summary>
        /// Gets or sets if the block will be refreseshed or not when the <see cref="hUnitConverter.IUnitBlock"/> properties changes.<br />
        /// This interface implements the INotifyPropertyChanged event.
        /// </summary>
        /// <value>
        ///   <c>true</c> if automatic refresh will be performed; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// This property is synonymous of the <c>hUnitConverter.IUnitBlockSettings</c> class; changing this property will also change
        /// the <see cref="hUnitConverter.IUnitBlockSettings.LockingSettingsAutomaticRefresh"/> property of the <see cref="hUnitConverter.IUnitBlockSettings"/> object.
        /// </remarks>
        bool LockingValuesAutomaticRefresh
        {
            get;
            // Setting this also sets LockingSettingsAutomaticRefresh, so locking values and
            // locking settings are the same switch.
            set;
        }

        /// <summary>
        /// Locks the automatic refresh of the values.
        /// </summary>
        void LockValuesAutomaticRefresh();

        /// <summary>
        /// Unlocks the automatic refresh of the values.
        /// </summary>
        /// <param name="pPerformRefresh">if set to <c>true</c> a refresh operation will be performed.</param>
        void UnlockValuesAutomaticRefresh(bool pPerformRefresh);

        /// <summary>
        /// Refreshes the (recalculates) the numbers values and the <see cref="ViewNumberString"/> of the unit.
        /// </summary>
        /// <remarks>
        /// This method must be called manually if you have locked (<see cref="IUnitBlock.LockingValuesAutomaticRefresh"/> = true) the automatic
        /// value update. You can lock the value by using the <see cref="IUnitBlock.LockValuesAutomaticRefresh"/> method.
        /// </remarks>
        void RefreshValues();

        /// <summary>
        /// Creates a clone of this item with all the data
        /// </summary>
        /// <returns>A clone of the block.</returns>
        object Clone();
    }

    #endregion

    #region IUnitSettings

    /// <summary>
    /// These are the identity and configuration of a unit, held apart from its numeric state, which
    /// is defined in IUnit.
    /// </summary>
    public interface IUnitSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the unique identifier for the unit in the database.
        /// </summary>
        /// <value>A <see cref="System.Int32"/>.</value>
        /// <remarks>Default initialization value for this property is 0.</remarks>
        int Id
        {
            // The default is 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the code for this unit converter.
        /// </summary>
        /// <value>A <see cref="System.String"/> object.</value>
        /// <returns>The code of this converter.</returns>
        /// <remarks>
        /// Default initialization value for this property is empty string ("").
        /// </remarks>
        string Code
        {
            get;
            // The default is the empty string.
            set;
        }

        /// <summary>
        /// Gets or sets the description for this unit converter.
        /// </summary>
        /// <value>A <see cref="System.String"/>.</value>
        /// <returns>The description of this converter.</returns>
        /// <remarks>
        /// Default initialization value for this property is empty string ("").
        /// </remarks>
        string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets if the values are defined in weight or volume.
        /// </summary>
        /// <value>A <see cref="System.Boolean"/>.</value>
        /// <returns>
        ///   <c>true</c> if values are defined in weight; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// Default initialization value for this property is <c>false</c> (values being defined in volume).
        /// </remarks>
        bool IsByWeight
        {
            get;
            // The default is false, meaning values are defined by volume.
            set;
        }

        /// <summary>
        /// Gets or sets a custom decimal separator for all the blocks.
        /// </summary>
        /// <value>A <see cref="System.String"/> value.</value>
        /// <returns>The decimal character to be used on this converter.</returns>
        string CustomDecimalSeparator
        {
            get;
            // This one separator applies to every block of the unit.
            set;
        }

        /// <summary>
        /// Gets or sets the block colection that defines this unit.
        /// </summary>
        /// <value>An <see cref="System.Collections.ObjectModel.ObservableCollection{IUnitBlock}"/> list of <see cref="IUnitBlock"/> interface..</value>
        /// <returns>The block list of this unit.</returns>
        ObservableCollection<IUnitBlock> Blocks
        {
            get;
            // The order of the blocks matters, because a fraction block is weighted against the
            // block before it or against the first block.
            set;
        }

        /// <summary>
        /// Gets the resolution of the values in the unit as the resolution of the smaller resolution of any block of the system.
        /// </summary>
        double Resolution
        {
            // This is the smallest resolution found among all the blocks.
            get;
        }

        /// <summary>
        /// Gets or sets if the block will be refreseshed or not when the <see cref="hUnitConverter.IUnit"/> properties changes.<br />
        /// This interface implements the INotifyPropertyChanged event.
        /// </summary>
        /// <value>
        ///   <c>true</c> if automatic refresh will be performed; otherwise, <c>false</c>.
        /// </value>
        bool LockingSettingsAutomaticRefresh
        {
            get;
            // While this is true, settings changes do not recalculate the blocks, so
            // RefreshSettings has to be called by hand after unlocking.
            set;
        }

        /// <summary>
        /// Locks the automatic refresh of the values.
        /// </summary>
        void LockSettingsAutomaticRefresh();

        /// <summary>
        /// Unlocks the automatic refresh of the values.
        /// </summary>
        /// <param name="pPerformRefresh">if set to <c>true</c> a refresh operation will be performed.</param>
        void UnlockSettingsAutomaticRefresh(bool pPerformRefresh);

        /// <summary>
        /// Refreshes (recalculates) the settings of all the blocks.<br />
        /// Using this function manually makes you to unlock the automatic update of the settings and give you the reponsibility
        /// to manually refresh the unit settings by calling this function manually.
        /// </summary>
        /// <remarks>
        /// This method must be called manually if you have locked (<see cref="IUnit.LockingValuesAutomaticRefresh"/> = true) the automatic
        /// value update. You can lock the value by using the <see cref="IUnit.LockValuesAutomaticRefresh"/> method.
        /// </remarks>
        void RefreshSettings();
    }
    #endregion

    #region IUnit

    /// <summary>
    /// Provides a mechanism to handle value-conversion between different concepts.<br />
    /// This interface is the basic interface to provide unit conversion in the hUnitConverter library. You can use whatever type of concepts to handle
    /// value conversion has your definition of unit.<br />
    /// The IUnit interface provides two main modes of value modification: <c>Number</c> property to handle values specifically into the unit, a
    /// <c>NumberVolume</c> and <c>NumberWeight</c> to handle conversion by da specific specific-weight or density.<br />
    /// <c>NumberSpecificWeight</c> can define the value of the density and the library will perform the conversions automatically when you set any
    /// of the three values. NumberSpecificWeight = NumberWeight/NumberVolume.
    /// </summary>
    public interface IUnit : IUnitSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the number of this unit in a generic manner.<br />
        /// This property will define the type of calculation (normal number, volume by specific-weight or weight by specific-weight) depending
        /// on the last set value in <see cref="LastSetNumberMode"/>.
        /// </summary>
        /// <value>A <see cref="System.Double"/> object.</value>
        /// <returns>The <see cref="System.Double"/>number.</returns>
        double Number
        {
            get;
            // Reads and writes go through the mode recorded in LastSetNumberMode, so the same
            // value can mean a plain number, a volume or a weight.
            set;
        }
        
        /// <summary>
        /// Gets or sets the number of this unit's volume.<br />
        /// This property is calculated by specific-weight or weight by specific-weight depending on the last
        /// setting by the user or the library.
        /// </summary>
        /// <value>A <see cref="System.Double"/> value.</value>
        /// <remarks>
        /// Setting this property will set <see cref="LastSetNumberMode"/> to <see cref="hUnitConverter.E_UnitSetNumberMode.ByVolume"/>, thus somewhere changing the specific-weight.
        /// </remarks>
        double NumberVolume
        {
            get;
            // Setting this switches LastSetNumberMode to ByVolume, which can change the specific
            // weight.
            set;
        }

        /// <summary>
        /// Gets or also the number of this unit'x weight.<br />
        /// This property is calculated by specific-weight or volume by specific-weight depending on the last
        /// setting by the user or the library.
        /// </summary>
        /// <value>A <see cref="System.Double"/> value.</value>
        /// <remarks>
        /// Setting this property will set <see cref="LastSetNumberMode"/> to <see cref="hUnitConverter.E_UnitSetNumberMode.ByWeight"/>, thus somewhere changing the specific-weight.
        /// </remarks>
        double NumberWeight
        {
            get;
            // Setting this switches LastSetNumberMode to ByWeight, which can change the specific
            // weight.
            set;
        }

        /// <summary>
        /// Gets or sets the specific-weight or density of this unit in weight-unit per volume-unit.<br />
        /// In other hand, this property defines the necesary values to make the mode of the volume and weight magnitudes values and its conversions.
        /// </summary>
        /// <value>A <see cref="System.Double"/></value>
        double NumberSpecificWeight
        {
            get;
            // This equals NumberWeight divided by NumberVolume; for example, with a density of 0.8
            // a volume of 5 gives a weight of 4.
            set;
        }

        /// <summary>
        /// Gets the last <see cref="hUnitConverter.E_UnitSetNumberMode"/> mode of the number calculation.
        /// </summary>
        /// <value>A member of <see cref="hUnitConverter.E_UnitSetNumberMode"/> enumeration.</value>
        E_UnitSetNumberMode LastSetNumberMode
        {
            get;
            // This starts as Undefined until a number is first set in one of the modes.
            set;
        }

        /// <summary>
        /// Gets or sets the full string representation of the number of the unit.
        /// </summary>
        /// <value>A <see cref="System.String"/> value.</value>
        string ViewFullString
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="System.Double"/> number representation of the weight of the unit calculated by specific-weight if necesary.
        /// </summary>
        /// <value>A <see cref="System.Double"/> number.</value>
        /// <returns>The <see cref="System.Double"/> number representation of the weight.</returns>
        double ViewNumberWeight
        {
            // This is the weight derived through the specific weight whenever the value was
            // entered by volume.
            get;
        }

        /// <summary>
        /// Gets the <see cref="System.Double"/> number representation of the rest of the weight of the unit calculated by specific-weight if necesary.
        /// </summary>
        /// <value>A <see cref="System.Double"/> number.</value>
        /// <returns>The <see cref="System.Double"/> number representation of the fractional part of the weight.</returns>
        double ViewNumberRest
        {
            get;
        }

        /// <summary>
        /// Gets or sets if the unit will be refreseshed or not when the <see cref="hUnitConverter.IUnit"/> properties changes.<br />
        /// This interface implements the INotifyPropertyChanged event.
        /// </summary>
        /// <value>
        ///   <c>true</c> if automatic refresh will be performed; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// This property is synonymous of the <c>hUnitConverter.IUnitSettings</c> class; changing this property will also change
        /// the <see cref="hUnitConverter.IUnitSettings.LockingSettingsAutomaticRefresh"/> property of the <see cref="hUnitConverter.IUnitSettings"/> object.
        /// </remarks>
        bool LockingValuesAutomaticRefresh
        {
            get;
            // Setting this also sets LockingSettingsAutomaticRefresh, so values and settings are
            // locked together.
            set;
        }

        /// <summary>
        /// Locks the automatic refresh of the values.
        /// </summary>
        void LockValuesAutomaticRefresh();

        /// <summary>
        /// Unlocks the automatic refresh of the values.
        /// </summary>
        /// <param name="pPerformRefresh">if set to <c>true</c> a refresh operation will be performed.</param>
        void UnlockValuesAutomaticRefresh(bool pPerformRefresh);

        /// <summary>
        /// Refreshes the (recalculates) the numbers values and the <see cref="hUnitConverter.IUnitBlock.ViewNumberString"/> of each block.
        /// </summary>
        /// <remarks>
        /// This method must be called manually if you have locked (<see cref="IUnit.LockingValuesAutomaticRefresh"/> = true) the automatic
        /// value update. You can lock the value by using the <see cref="IUnit.LockValuesAutomaticRefresh"/> method.
        /// </remarks>
        void RefreshValues();

        /// <summary>
        /// Loads all the data from another instance to this instance (assumes it as a clone if you like).<br />
        /// The blocks are also cloned in this operation.
        /// </summary>
        /// <param name="pSourceSettings">The settings of the source unit.</param>
        void LoadFromSourceUnit(IUnitSettings pSourceSettings);

        /// <summary>
        /// Creates a clone of this item with all the data
        /// </summary>
        /// <returns>A clone of this unit.</returns>
        object Clone();
    }

    #endregion

    #endregion
}
