/*
 * Holds one block of a value shown across several blocks of a parent unit, for example a whole
 * part and a remainder, and keeps its share of the parent's number, its display text and its
 * weight settings in step. Weight settings flow down the parent's block list: changing a block's
 * weight type or weights recomputes its ActualBlockWeight and Resolution and then asks the next
 * block to do the same. Values flow the same way: setting Number splits it into this block's
 * rounded ViewNumber and passes the remainder as the next block's Number. Editing the display text
 * or ViewNumber goes the other way, rebuilding the parent's Number from the weights of all blocks.
 * The two Lock/Unlock pairs pause either cascade so that several changes can be made before a
 * single refresh.
 */
namespace hUnitConverter 
{
	using System;
	using System.Runtime.CompilerServices;
	using System.ComponentModel;
	using System.Linq;
    using velveVex;

    // Blocchi Che compongono la UnitConverter.
    public class UnitBlock : IUnitBlock, IUnitBlockSettings, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Every runtime error caught by the conversion properties and Clone is logged here and
        /// then rethrown.
        /// </summary>
        private velveVex.ILog _Log = velveVex.LogManager.GetLogger("hUnitConverter.UnitBlock");

		/// <summary>
		/// The owning unit supplies the block list, the total Number, Resolution, the by-weight
		/// mode, the specific weight and the custom decimal separator.
		/// </summary>
		private IUnit _Parent;
		/// <summary>
		/// How many base units one unit of this block is worth; ViewNumber is Number divided by
		/// this value, so 0 disables value refresh.
		/// </summary>
		private double _ActualBlockWeight = 0;
		private double _Resolution = 0;
		private E_BlockWeightType _BlockWeightType = E_BlockWeightType.PreviousBlockFraction;
		private double _AbsoluteBlockWeight = 0;
		private double _RelativeBlockWeightFraction = 0;
		private string _Symbol = "";
		private bool _ViewZero = true;
		private int _MinDigits = 0;
		private int _MaxDigits = 0;
		private double _RoundTo = 0;
		/// <summary>
		/// While true, RefreshActualWeight does nothing, so several settings can change without
		/// repeated cascades.
		/// </summary>
		private bool _LockingSettingsAutomaticRefresh = false;

		/// <summary>
		/// The amount given to this block in the parent's base units; earlier blocks pass it down
		/// as what they leave over.
		/// </summary>
		private double _Number = 0;
		/// <summary>
		/// Starts true so that the first assignment to Number runs a refresh even when the value is
		/// the same as the initial 0.
		/// </summary>
		private bool _NeedRefresh = true;
		private double _ViewNumber = 0;
		private string _ViewFullString = "";
		private string _ViewNumberString = "";
		private double _ViewNumberWeight = 0;
		private double _ViewNumberRest = 0;
		/// <summary>
		/// While true, RefreshValuesFromNumber and the push from ViewNumber to the parent are
		/// skipped.
		/// </summary>
		private bool _LockingValuesAutomaticRefresh = false;

		public UnitBlock()
		{

		}

		#region IUnitBlockStructure interface Implementation

		public virtual IUnit Parent
		{
			get { return _Parent; }
			// Both lock flags are copied from the parent's settings lock when a parent is
			// attached; assigning null clears the field without raising an event.
			set
			{
				if (_Parent != value)
				{
					_Parent = value;

					if (value != null)
					{
						_LockingSettingsAutomaticRefresh = _Parent.LockingSettingsAutomaticRefresh;

						if (value != null)
						{
							_LockingValuesAutomaticRefresh = Parent.LockingSettingsAutomaticRefresh;
						}

						OnPropertyChanged("Parent");
					}
				}
			}
		}

		public E_BlockWeightType BlockWeightType
		{
			get { return _BlockWeightType; }
			set
			{
				if (_BlockWeightType != value)
				{
					_BlockWeightType = value;
					OnPropertyChanged("BlockWeightType", _BlockWeightType);

					// ActualBlockWeight depends on the weight type, so it and every later block
					// are recomputed.
					this.RefreshActualWeight();
				}
			}
		}

		public double ActualBlockWeight
		{
			get { return _ActualBlockWeight; }
			internal set
			{
				if (_ActualBlockWeight != value)
				{
					_ActualBlockWeight = value;
					OnPropertyChanged("ActualBlockWeight", _ActualBlockWeight);
				}
			}
		}

		public double Resolution
		{
			get { return _Resolution; }
			internal set
			{
				if (_Resolution != value)
				{
					_Resolution = value;
					OnPropertyChanged("Resolution", _Resolution);
				}
			}
		}

		public double AbsoluteBlockWeight
		{
			get { return _AbsoluteBlockWeight; }
			set
			{
				if (_AbsoluteBlockWeight != value)
				{
					_AbsoluteBlockWeight = value;
					OnPropertyChanged("AbsoluteBlockWeight", _AbsoluteBlockWeight);

					this.RefreshActualWeight();
				}
			}
		}

		public double RelativeBlockWeightFraction
		{
			get { return _RelativeBlockWeightFraction; }
			set
			{
				if (_RelativeBlockWeightFraction != value)
				{
					_RelativeBlockWeightFraction = value;
					OnPropertyChanged("RelativeBlockWeightFraction", _RelativeBlockWeightFraction);

					this.RefreshActualWeight();
				}
			}
		}

		public string Symbol
		{
			get { return _Symbol; }
			set
			{
				if (_Symbol != value)
				{
					_Symbol = value;
					OnPropertyChanged("Symbol", _Symbol);
				}
			}
		}

		public bool ViewZero
		{
			get
			{ return _ViewZero; }
			set
			{
				if (_ViewZero != value)
				{
					_ViewZero = value;
					OnPropertyChanged("ViewZero", _ViewZero);
				}
			}
		}

		public int MinDigits
		{
			get { return _MinDigits; }
			set
			{
				if (_MinDigits != value)
				{
					_MinDigits = value;
					OnPropertyChanged("MinDigits", _MinDigits);
				}
			}
		}

		public int MaxDigits
		{
			get
			{
				// Clamps up to MinDigits and writes the result back without raising an event, so
				// MaxDigits is never below MinDigits when read.
				if (_MaxDigits < _MinDigits)
				{
					_MaxDigits = _MinDigits;
				}

				return _MaxDigits;
			}
			set
			{
				if (_MaxDigits != value)
				{
					_MaxDigits = value;
					OnPropertyChanged("MaxDigits", _MaxDigits);
				}
			}
		}

		public double RoundTo
		{
			get { return _RoundTo; }
			set
			{
				if (_RoundTo != value)
				{
					_RoundTo = value;
					OnPropertyChanged("RoundTo", _RoundTo);
				}
			}
		}

		public bool LockingSettingsAutomaticRefresh
		{
			get { return _LockingSettingsAutomaticRefresh; }
			set
			{
				if (_LockingSettingsAutomaticRefresh != value)
				{
					_LockingSettingsAutomaticRefresh = value;
					OnPropertyChanged("LockingSettingsAutomaticRefresh", _LockingSettingsAutomaticRefresh);
				}
			}
		}

		/// <summary>
		/// Setting the flag through the property only raises a change event and refreshes nothing;
		/// call UnlockSettingsAutomaticRefresh(true) to apply pending changes.
		/// </summary>
		public void LockSettingsAutomaticRefresh()
		{
			this.LockingSettingsAutomaticRefresh = true;
		}

		public void UnlockSettingsAutomaticRefresh(bool pPerformRefresh)
		{
			this.LockingSettingsAutomaticRefresh = false;

			if (pPerformRefresh)
			{
				RefreshSettings();
			}
		}

		public void RefreshSettings()
		{
			this.RefreshActualWeight();
		}

		#endregion

		#region IUnitBlockProperties interface Implementation

		/// <summary>
		/// Set by the previous block before it passes its remainder down, so this block refreshes
		/// even when the remainder equals its old Number.
		/// </summary>
		internal bool NeedRefresh
		{
			get { return _NeedRefresh; }
			set
			{
				if (_NeedRefresh != value)
				{
					_NeedRefresh = value;
					OnPropertyChanged("NeedRefresh", _NeedRefresh);
				}
			}
		}

		public double Number
		{
			get { return _Number; }
			set
			{
				// A pending NeedRefresh forces the refresh, which matters after settings change
				// while the value stays the same.
				if ((_Number != value) || _NeedRefresh)
				{
					_NeedRefresh = false;
					_Number = value;

					this.OnPropertyChanged("Number", _Number);

					// Siccome il NumberValue è una funzione, chiedo refresh
					OnPropertyChanged("NumberValue");

					// Siccome il NumberWeight è una funzione, chiedo refresh
					OnPropertyChanged("NumberWeight");

					RefreshValuesFromNumber();
				}
			}
		}

		/// <summary>
		/// In by-weight mode Number is a weight and volume is weight divided by specific weight,
		/// for example 4 / 0.8 = 5; otherwise Number is already the volume. Parent must be set,
		/// because Parent.IsByWeight is read first.
		/// </summary>
		public double NumberVolume
		{
			get
			{
				try
				{
					if (Parent.IsByWeight)
					{
						return _Number / this.NumberSpecificWeight;
					}
					else
					{
						return _Number;
					}
				}
				catch (System.Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					if (Parent.IsByWeight)
					{
						Number = value * this.NumberSpecificWeight;
					}
					else
					{
						Number = value;
					}
				}
				catch (System.Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// The inverse of NumberVolume: in volume mode, weight is Number times the specific weight,
		/// and assigning a weight divides by it before storing.
		/// </summary>
		public double NumberWeight
		{
			get
			{
				try
				{
					if (Parent.IsByWeight)
					{
						return _Number;
					}
					else
					{
						return _Number * this.NumberSpecificWeight;
					}
				}
				catch (System.Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					if (Parent.IsByWeight)
					{
						this.Number = value;
					}
					else
					{
						this.Number = value / this.NumberSpecificWeight;
					}
				}
				catch (System.Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;

				}
			}
		}

		/// <summary>
		/// Falls back to 1 without a parent, which makes weight and volume equal.
		/// </summary>
		public double NumberSpecificWeight
		{
			get
			{
				if (Parent != null)
				{
					return Parent.NumberSpecificWeight;
				}
				else
				{
					return 1;
				}
			}
		}

		public string ViewFullString
		{
			get { return _ViewFullString; }
			set
			{
				if (_ViewFullString != value)
				{
					_ViewFullString = value;
					OnPropertyChanged("ViewFullString", _ViewFullString);

					// The text is parsed back into ViewNumberString and then ViewNumber, and this
					// ends by rebuilding the parent's Number.
					RefreshValuesFromFullString();
				}
			}
		}

		public double ViewNumber
		{
			get { return _ViewNumber; }
			set
			{
				if (_ViewNumber != value)
				{
					_ViewNumber = value;
					OnPropertyChanged("ViewNumber", _ViewNumber);
					RefreshValuesFromViewNumber();
				}
			}
		}

		public string ViewNumberString
		{
			get { return _ViewNumberString; }
			set
			{
				if (_ViewNumberString != value)
				{
					_ViewNumberString = value;
					OnPropertyChanged("ViewNumberString", _ViewNumberString);

					RefreshValuesFromViewNumberString();
				}
			}
		}

		public double ViewNumberWeight
		{
			get { return _ViewNumberWeight; }
			internal set
			{
				if (_ViewNumberWeight != value)
				{
					_ViewNumberWeight = value;
					OnPropertyChanged("ViewNumberWeight", _ViewNumberWeight);
				}
			}
		}

		public double ViewNumberRest
		{
			get { return _ViewNumberRest; }
			internal set
			{
				if (_ViewNumberRest != value)
				{
					_ViewNumberRest = value;
					OnPropertyChanged("ViewNumberRest", _ViewNumberRest);
				}
			}
		}

		public bool LockingValuesAutomaticRefresh
		{
			get { return _LockingValuesAutomaticRefresh; }
			set
			{
				if (_LockingValuesAutomaticRefresh != value)
				{
					_LockingValuesAutomaticRefresh = value;
					OnPropertyChanged("LockingValuesAutomaticRefresh", _LockingValuesAutomaticRefresh);
				}
			}
		}

		public void LockValuesAutomaticRefresh()
		{
			this.LockingValuesAutomaticRefresh = true;
		}

		/// <summary>
		/// Passing true runs one RefreshValues, recomputing this block and, through the remainder
		/// chain, every block after it.
		/// </summary>
		public void UnlockValuesAutomaticRefresh(bool pPerformRefresh)
		{
			this.LockingValuesAutomaticRefresh = false;

			if (pPerformRefresh)
			{
				RefreshValues();
			}
		}

		public void RefreshValues()
		{
			RefreshValuesFromNumber();
		}

		/// <summary>
		/// Turns Number into the shown value, its text and the remainder, then hands the remainder
		/// to the next block, so one call on the first block refreshes the whole chain. It does
		/// nothing while values are locked or while ActualBlockWeight is not positive.
		/// </summary>
		private void RefreshValuesFromNumber()
		{
			try
			{
				if (!_LockingValuesAutomaticRefresh)
				{
					if (ActualBlockWeight > 0)
					{
						int parentBlockIndex = -1;
						bool isLastBlock = true;

						// A block without a parent is treated as the last block, so a rounded-up
						// value is never pulled back.
						if (Parent != null)
						{
							parentBlockIndex = this.GetParentIndexOf();
							isLastBlock = parentBlockIndex >= Parent.Blocks.Count - 1;
						}

						double value = 0;

						value = _Number / ActualBlockWeight;

						double valueBeforeRound = value;
						value = Common.RoundAtNearest(value, RoundTo);
						// Math.Round throws ArgumentOutOfRangeException unless MaxDigits is
						// between 0 and 15.
						value = Math.Round(value, MaxDigits);

						// Rounding up on a block that is not the last can claim more than the
						// parent holds. Example: weight 12 and MaxDigits 0, so the rounding step
						// is 1. With Number 33, when rounding gives 3 instead of 2.75, the partial
						// sum 36 exceeds 33 by more than Resolution / 2, so the value drops to 2
						// and 9 is left for the next block.
						if (!isLastBlock)
						{
							if (Math.Abs(value) > Math.Abs(valueBeforeRound))
							{
								double roundingValue = Math.Pow(0.1, _MaxDigits);

								if (_RoundTo > roundingValue)
								{
									roundingValue = _RoundTo;
								}

								double partial = 0;

								// Sums the shown weights of earlier blocks, which relies on them
								// having been refreshed first, as the block-to-block cascade does.
								for (int blockIndex = 0; blockIndex < parentBlockIndex; blockIndex++)
								{
									partial += _Parent.Blocks.ElementAt(blockIndex).ViewNumberWeight;
								}

								partial += ((value * ActualBlockWeight));

								// Within half the parent's resolution, the rounded-up value is
								// kept as is.
								if (Math.Abs(partial) - Math.Abs(_Parent.Number) <= _Parent.Resolution / 2)
								{
								}
								else
								{	// Bisognava arrestare l'incremento se il numero diventava più grande di quanto effettivamente disponibile.
									// The step follows the sign of Number, so negative values are
									// also moved toward zero.
									if (_Number < 0)
									{
										roundingValue *= -1;
									}

									value -= roundingValue;
								}
							}
						}

						// The field is written directly so that the ViewNumber setter does not
						// push the value back to the parent.
						this._ViewNumber = value;
						OnPropertyChanged("ViewNumber", _ViewNumber);

						ViewNumberWeight = _ViewNumber * ActualBlockWeight;

						// With ViewZero false, a zero block shows as empty text.
						if ((_ViewNumber == 0) && !this.ViewZero)
						{
							_ViewNumberString = "";
							_ViewFullString = "";
						}
						else
						{
							// A parent of type Unit provides the output number format; otherwise
							// the current culture's decimal separator is used for padding.
							if ((Parent != null) && ((object)(Parent) is Unit))
							{
								_ViewNumberString = _ViewNumber.ToString(((Unit)((object)(Parent))).OutputNFI);
								_ViewNumberString = Common.PadForViewDigits(_ViewNumberString, this._MinDigits, MaxDigits, ((Unit)((object)(Parent))).OutputNFI.NumberDecimalSeparator);

							}
							else
							{
								_ViewNumberString = _ViewNumber.ToString();
								_ViewNumberString = Common.PadForViewDigits(_ViewNumberString, this._MinDigits, MaxDigits, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
							}

							// Trim removes the trailing space when Symbol is empty; ViewNumber 2
							// with symbol ft gives "2 ft".
							_ViewFullString = string.Format("{0} {1}", _ViewNumberString, Symbol).Trim();
						}

						OnPropertyChanged("ViewNumberString", _ViewNumberString);
						OnPropertyChanged("ViewFullString", _ViewFullString);

						ViewNumberRest = _Number - _ViewNumberWeight;

						if (parentBlockIndex >= 0)
						{
							if (parentBlockIndex < (Parent.Blocks.Count - 1) && (Parent.Blocks.ElementAt(parentBlockIndex + 1) != null))
							{
								if (Parent.Blocks.ElementAt(parentBlockIndex + 1) is UnitBlock)
								{
									((UnitBlock)(Parent.Blocks.ElementAt(parentBlockIndex + 1))).NeedRefresh = true;
								}

								// A remainder with the opposite sign to Number, left by rounding
								// up, is replaced by 0. Example: Number 11.6 and weight 12 when
								// rounding yields 1, so 12 - 11.6 = 0.4 is within half a
								// resolution of 12, the rest is -0.4 and the next block gets 0.
								if (((_Number >= 0.0d) && (_ViewNumberRest >= 0.0d)) || ((_Number <= 0.0d) && (_ViewNumberRest <= 0.0d)))
								{
									Parent.Blocks.ElementAt(parentBlockIndex + 1).Number = ViewNumberRest;
								}
								else
								{
									Parent.Blocks.ElementAt(parentBlockIndex + 1).Number = 0;
								}
							}
						}
					}
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Comparison is case-insensitive because both the text and Symbol are uppercased before
		/// the symbol is removed; "2 FT" with symbol ft becomes "2".
		/// </summary>
		private void RefreshValuesFromFullString()
		{
			try
			{
				ViewNumberString = (string.IsNullOrEmpty(this._Symbol) ? _ViewFullString.ToUpper() : _ViewFullString.ToUpper().Replace(this._Symbol.ToUpper(), "")).Trim();
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Writes the weight field directly without an event, then sets the parent's Number to the
		/// sum of every block's shown weight; for example blocks of weight 12 and 1 showing 2 and 5
		/// give 29.
		/// </summary>
		private void RefreshValuesFromViewNumber()
		{
			try
			{
				_ViewNumberWeight = _ViewNumber * _ActualBlockWeight;

				if ((!_LockingValuesAutomaticRefresh) && (_Parent != null) && (_Parent.Blocks != null))
				{
					_Parent.Number = (_Parent.Blocks.Sum(myBlock => myBlock.ViewNumberWeight));
				}
			}
			catch
			{
				throw;
			}
		}

		private void RefreshValuesFromViewNumberString()
		{
			try
			{
				if (_ViewNumberString != "")
				{
					// A comma and any custom separator are both read as the decimal point before
					// parsing with Common.PointNFI; text that still does not parse makes
					// Double.Parse throw FormatException.
					string numbers = _ViewNumberString.Replace(',', '.');

					if ((_Parent != null) && (_Parent.CustomDecimalSeparator != ""))
					{
						numbers = numbers.ToUpper().Replace(_Parent.CustomDecimalSeparator.ToUpper(), ".");
					}

					ViewNumber = Double.Parse(numbers, Common.PointNFI);
				}
				else
				{
					ViewNumber = 0;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Recomputes this block's weight and resolution, then calls RefreshSettings on the next
		/// block, so a change ripples to the end of the list in order, each block reading values
		/// its predecessor has just updated.
		/// </summary>
		internal void RefreshActualWeight()
		{
			try
			{
				if (!_LockingSettingsAutomaticRefresh)
				{
					double actualBlockWeight = 0;
					int parentBlockIndex = this.GetParentIndexOf();

                    switch (_BlockWeightType)
                    {
                        case E_BlockWeightType.Absolute:
                            {
                                actualBlockWeight = _AbsoluteBlockWeight;
                                break;
                            }
                        case E_BlockWeightType.PreviousBlockFraction:
                            {
                                // The first block, or a fraction of zero or less, uses its own
                                // absolute weight. Otherwise, for example, a previous block of
                                // weight 12 and a fraction of 12 give 1.
                                if ((parentBlockIndex == 0) || (_RelativeBlockWeightFraction <= 0)) //Devo recuperare il peso massimo del blocco precedente o del primo blocco
                                {
                                    actualBlockWeight = _AbsoluteBlockWeight;
                                }
								else if (parentBlockIndex > 0) 
								{
                                    // Divides the previous block's actual weight, which is why
                                    // earlier blocks must be refreshed before later ones.
                                    actualBlockWeight = _Parent.Blocks.ElementAt(parentBlockIndex - 1).ActualBlockWeight / this._RelativeBlockWeightFraction;
                                }
                                break;
                            }
                        case E_BlockWeightType.FirstBlockFraction:
                            {
                                if ((parentBlockIndex == 0) || (_RelativeBlockWeightFraction <= 0)) //Devo recuperare il peso massimo del blocco precedente o del primo blocco
                                {
                                    actualBlockWeight = _AbsoluteBlockWeight;
                                }
								else if (parentBlockIndex > 0)
								{
                                    // Divides the first block's absolute weight rather than its
                                    // actual weight.
                                    actualBlockWeight = _Parent.Blocks.ElementAt(0).AbsoluteBlockWeight / this._RelativeBlockWeightFraction;
                                }
								break;
                            }
                    }

                    this.ActualBlockWeight = actualBlockWeight;

					// The rounding step is the larger of 0.1 to the power MaxDigits and RoundTo.
					// With weight 12, MaxDigits 1 and RoundTo 0.5 the step is 0.5, so Resolution
					// is 6.
					double roundingValue = Math.Pow(0.1, this.MaxDigits);
                    if (_RoundTo > roundingValue)
                    {
                        roundingValue = _RoundTo;
                    }

                    this.Resolution = _ActualBlockWeight * roundingValue;

                    if (_Parent != null)
					{
						if (parentBlockIndex < (_Parent.Blocks.Count - 1))
						{
							if (_Parent.Blocks.ElementAt(parentBlockIndex + 1) != null)
							{
								_Parent.Blocks.ElementAt(parentBlockIndex + 1).RefreshSettings();
							}
						}
					}
				}
			}
			catch
			{
				throw;
			}
		}

        /// <summary>
        /// Returns -1 without a parent or when this block is not in the parent's list.
        /// </summary>
        protected int GetParentIndexOf()
        {
            int parentBlockIndex = -1;

            if (_Parent != null)
            {
                parentBlockIndex = _Parent.Blocks.IndexOf(((IUnitBlock)(this)));
            }

            return parentBlockIndex;
        }

		#endregion

		#region INotifyPropertyChanged interface Implementation

		// This code added to correctly implement the INotifyPropertyChangedEvent.
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Logs only when there are listeners and a value is given; calls that pass only a name
		/// raise the event without logging.
		/// </summary>
		protected virtual void OnPropertyChanged(string pPropertyName, object pValue = null)
		{
            if (PropertyChanged != null)
            {
                if (pValue != null)
                {
                    _Log.DebugFormat("PropertyChanged: {0}={1}", pPropertyName, pValue);
                }

                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

		#endregion

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares Parent, the logger and the
		/// current PropertyChanged subscribers and is not added to the parent's block list.
		/// </summary>
		public object Clone()
		{
            try
            {
                return this.MemberwiseClone();
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
		}
	}
}
