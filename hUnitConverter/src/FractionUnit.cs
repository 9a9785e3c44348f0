using System;

namespace hUnitConverter
{
    /// <summary>
    /// Provides a specialized <see cref="SingleBlockUnit"/> class with two <see cref="IUnitBlock"/> objects.<br />
    /// The first is an integer-block defined by the <see cref="Factor"/> property; the second is a fraction-block defined by the <see cref="Fraction"/> property.
    /// </summary>
    public class FractionUnit : SingleBlockUnit
    {
        /// <summary>
        /// Gets or sets the factor of the block.
        /// </summary>
        /// <value>A <see cref="System.Double"/></value>
        /// <returns>
        /// The factor defining the <see cref="IUnitBlockSettings.AbsoluteBlockWeight"/> of this block and, therefore, how its value will be calculated.<br />
        /// Notice that this property is write and read only, but the <see cref="IUnitBlockSettings.BlockWeightType"/> of the object in at index 0
        /// will remain allways <see cref="E_BlockWeightType.Absolute"/>.
        /// </returns>
        public override double Factor
        {
            // The integer block is the one at index 0, so this getter assumes the base Initialize
            // has already added it before any access.
            get { return this._Blocks[0].AbsoluteBlockWeight; }
            set
            {
                // The comparison skips the write and the notification when the value is unchanged,
                // so setting the same factor twice raises no PropertyChanged event.
                if (this._Blocks[0].AbsoluteBlockWeight != value)
                {
                    // The weight is written before the event is raised, so handlers that read
                    // Factor already see the new value.
                    this._Blocks[0].AbsoluteBlockWeight = value;
                    OnPropertyChanged("Factor", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the fraction of the block.
        /// </summary>
        /// <value>A <see cref="System.Double"/></value>
        /// <returns>
        /// The factor defining the <see cref="IUnitBlockSettings.AbsoluteBlockWeight"/> of this block and, therefore, how its value will be calculated.<br />
        /// Notice that this property is write and read only, but the <see cref="IUnitBlockSettings.BlockWeightType"/> of the object at index 1
        /// will remain allways <see cref="E_BlockWeightType.PreviousBlockFraction"/>.
        /// </returns>
        public override double Fraction
        {
            // The getter reads and the setter writes RelativeBlockWeightFraction, so the value
            // read back matches the value just set.
            get { return this._Blocks[1].RelativeBlockWeightFraction; }
            set
            {
                // The change check compares against the relative fraction, the same value the
                // getter returns, so it decides by what was last stored.
                if (this._Blocks[1].RelativeBlockWeightFraction != value)
                {
                    // Index 1 exists only after Initialize has appended the fraction block;
                    // touching Fraction before then would index past the end of the list.
                    this._Blocks[1].RelativeBlockWeightFraction = value;
                    OnPropertyChanged("Fraction", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IUnitBlockSettings.Symbol"/> of the block at index 0.
        /// </summary>
        /// <value>A <see cref="System.String"/></value>
        /// <returns>The symbol of the block.</returns>
        public string IntegerSymbol
        {
            // The symbol is read from the integer block at index 0; the fraction block keeps its
            // own symbol.
            get { return this._Blocks[0].Symbol; }
            set
            {
                // Unchanged symbols raise no notification, which keeps bound views from refreshing
                // for nothing.
                if (this._Blocks[0].Symbol != value)
                {
                    this._Blocks[0].Symbol = value;
                    OnPropertyChanged("IntegerSymbol", value);
                }
            }
        }

        /// <summary>
        /// Adds the fraction <see cref="UnitBlock"/> object to complete the unit creation.
        /// </summary>
        protected override void Initialize()
        {
            // The base call must run first so that the integer block lands at index 0 and the
            // fraction block appended next lands at index 1.
            base.Initialize();
            // The fraction block is weighted as a fraction of the block before it, so it depends
            // on the integer block keeping its position at index 0.
            this._Blocks.Add(new UnitBlock { BlockWeightType = E_BlockWeightType.PreviousBlockFraction });
        }
    }
}
