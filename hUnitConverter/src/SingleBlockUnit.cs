
namespace hUnitConverter
{
	/// <summary>
	/// Single block unit to work with hUnitConverter library.
	/// </summary>
	/// <remarks>
	/// This unit will allow to work with a single unit value.
	/// </remarks>
	public class SingleBlockUnit : Unit
	{
		#region Members
		/// <summary>
		/// Starts true so the first Factor or Fraction assignment always updates the block weight
		/// and notifies, even when it equals the default.
		/// </summary>
		bool _NeedRefresh = true;
		double _Factor = 1;
		double _Fraction = 1;
		#endregion Members

		#region Strong typing
		/// <summary>
		/// Gets or sets the factor of unit from the base unit.
		/// </summary>
		/// <value>The factor of unit from the base unit.</value>
		/// <remarks>If unit as no power, the value is unit per base unit.</remarks>
		public virtual double Factor
		{
			get
			{
				return _Factor;
			}
			set
			{
				if (_Factor != value || _NeedRefresh)
				{
					_NeedRefresh = false;
					_Factor = value;
					// A non-positive fraction is reset through the property so its own weight
					// update and notification run as well.
					if (_Fraction <= 0)
					{
						Fraction = 1;
					}
					else
					{
						// The weight is the value per fraction, e.g. factor 1 with fraction 3
						// gives 1/3.
						_Blocks[0].AbsoluteBlockWeight = _Factor / _Fraction;
					}
					OnPropertyChanged("Factor", _Factor);
				}
			}
		}

		/// <summary>
		/// Gets or sets the fraction of unit from the possibly unusable number of factor.
		/// </summary>
		/// <value>The fraction of unit from the possibly unusable number of factor.</value>
		public virtual double Fraction
		{
			get
			{
				return _Fraction;
			}
			set
			{
				if (_Fraction != value || _NeedRefresh)
				{
					_NeedRefresh = false;
					_Fraction = value;
					// Zero or negative would give a division by zero or a negative weight, so it
					// falls back to 1.
					if (_Fraction <= 0)
					{
						_Fraction = 1;
					}
					_Blocks[0].AbsoluteBlockWeight = _Factor / _Fraction;
					// Raised with the value that was passed in, so after a reset to 1 the event
					// still carries the rejected number.
					OnPropertyChanged("Fraction", value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the symbol of this unit.
		/// </summary>
		/// <value>The symbol of this unit.</value>
		/// <remarks>Display purpose only.</remarks>
		public string Symbol
		{
			get
			{
				// The display settings belong to the last block; this unit holds a single block,
				// so that is the one added in Initialize.
				return _Blocks[_Blocks.Count - 1].Symbol;
			}
			set
			{
				if (_Blocks[_Blocks.Count - 1].Symbol != value)
				{
					_Blocks[_Blocks.Count - 1].Symbol = value;
					OnPropertyChanged("Symbol", value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of digits of the decimal part to show.
		/// </summary>
		/// <value>The maximum number of digits of the decimal part to show.</value>
		/// <remarks>Display purpose only or to use with <see cref="MinDigits"/>.</remarks>
		public int MaxDigits
		{
			get
			{
				return _Blocks[_Blocks.Count - 1].MaxDigits;
			}
			set
			{
				if (_Blocks[_Blocks.Count - 1].MaxDigits != value)
				{
					_Blocks[_Blocks.Count - 1].MaxDigits = value;
					OnPropertyChanged("MaxDigits", value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum number of digits of the decimal part to show.
		/// </summary>
		/// <value>The minimum number of digits of the decimal part to show.</value>
		/// <remarks>Display purpose only or to use with <see cref="MaxDigits"/>.</remarks>
		public int MinDigits
		{
			get
			{
				return _Blocks[_Blocks.Count - 1].MinDigits;
			}
			set
			{
				if (_Blocks[_Blocks.Count - 1].MinDigits != value)
				{
					_Blocks[_Blocks.Count - 1].MinDigits = value;
					OnPropertyChanged("MinDigits", value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the number to where round is applied.
		/// </summary>
		/// <value>Round number.</value>
		/// <remarks>0 for unknown, or remember its value. Display or calculation purpose.</remarks>
		public double RoundTo
		{
			get
			{
				return _Blocks[_Blocks.Count - 1].RoundTo;
			}
			set
			{
				if (_Blocks[_Blocks.Count - 1].RoundTo != value)
				{
					_Blocks[_Blocks.Count - 1].RoundTo = value;
					OnPropertyChanged("RoundTo", value);
				}
			}
		}
		#endregion Strong typing

		#region Initialize
		/// <summary>
		/// Initialize this instance.
		/// This can generate override by host class constructor.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			// The single block is created here; every property above indexes it and would fail
			// before this runs.
			_Blocks.Add(new UnitBlock() { BlockWeightType = E_BlockWeightType.Absolute });
		}
		#endregion Initialize
	}
}
