/*
 * Decides whether a circuit needs a purge because too little was dispensed in a recent window, and
 * builds the purge dispense request. IsNeeded sums the circuit's daily dispensed amounts, which it
 * reaches through Parent.Parent.LocalData. GetDispensingCanItem wraps the single circuit item from
 * GetDispensingCanItemCircuit into a can item marked as Purge. FromXElement and ToXElement persist
 * the settings, and loading goes through the property setters, so their validation also applies to
 * stored values.
 */
using hDispenserInterfaces;
using syriRo.Protocol;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
	public class TELREVEXMinimumScheduledDispense : hSynchronizableBaseItem, IXElementSerializableItem
	{
		TELREVEXPurgeSettings _Parent = null;
		Boolean _IsEnabled = false;
		Double _ThresholdMl = 100;
		/// <summary>
		/// Five-day look-back window, and the same default FromXElement uses.
		/// </summary>
		TimeSpan _AlarmTime = new TimeSpan(5, 0, 0, 0);
		Double _DispenseMl = 100;
		Double _DispenseSpeedPerc = 50;
		/// <summary>
		/// 
		/// </summary>
		public TELREVEXMinimumScheduledDispense()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		public TELREVEXMinimumScheduledDispense(TELREVEXPurgeSettings pParent)
		{
			_Parent = pParent;
		}
		/// <summary>
		/// 
		/// </summary>
		public TELREVEXPurgeSettings Parent
		{
			get { return this._Parent; }
			internal set
			{
				if (_Parent != value)
				{
					_Parent = value;
					OnPropertyChanged("Parent");
				}
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public Boolean IsEnabled
		{
			get { return this._IsEnabled; }
			set
			{
				if (_IsEnabled != value)
				{
					_IsEnabled = value;
					OnPropertyChanged("IsEnabled");
					OnPropertyChanged("IsNeeded");
				}
			}
		}
		public Double ThresholdMl
		{
			get { return _ThresholdMl; }
			set
			{
				if (_ThresholdMl != value)
				{
					_ThresholdMl = value;
					OnPropertyChanged("ThresholdMl");
				}
			}
		}
		public TimeSpan AlarmTime
		{
			get { return _AlarmTime; }
			set
			{
				if (_AlarmTime != value)
				{
					_AlarmTime = value;
					OnPropertyChanged("AlarmTime");
				}
			}
		}
		public Double DispenseMl
		{
			get { return _DispenseMl; }
			set
			{
				// Negative amounts are ignored silently and the old value is kept.
				if ((_DispenseMl != value) && (value >= 0))
				{
					_DispenseMl = value;
					OnPropertyChanged("DispenseMl");
				}
			}
		}
		public Double DispenseSpeedPerc
		{
			get { return _DispenseSpeedPerc; }
			set
			{
				if (_DispenseSpeedPerc != value)
				{
					// Clamping happens after the equality check, so setting 150 while the value is
					// already 100 still raises the notifications.
					if (value < 0)
						value = 0;
					else if (value > 100)
						value = 100;
					_DispenseSpeedPerc = value;
					OnPropertyChanged("DispenseSpeedPerc");
					OnPropertyChanged("BindedSpeedPerc");
					OnPropertyChanged("BindedSpeedRpm");
				}
			}
		}
		/// <summary>
		/// BindedSpeedPerc and BindedSpeedRpm store nothing of their own. Both convert to and from
		/// DispenseSpeedPerc through TELREVEXDefault, so their change notifications are raised from
		/// the DispenseSpeedPerc setter.
		/// </summary>
		public Double BindedSpeedPerc
		{
			get { return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(DispenseSpeedPerc); }
			set
			{
				value = TELREVEXDefault.ValidatePercValue(value);
				DispenseSpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
			}
		}
		public Int32 BindedSpeedRpm
		{
			get { return TELREVEXDefault.GetSpeedRpmFromPerc(DispenseSpeedPerc); }
			set
			{
				value = TELREVEXDefault.ValidateRpmValue(value);
				DispenseSpeedPerc = TELREVEXDefault.GetSpeedPercFromRpm(value);
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public Boolean IsNeeded
		{
			get
			{
				Boolean ret = false;
				try
				{
					// A zero or negative threshold or dispense amount disables the check. A null
					// or empty daily list also yields false.
					if ((IsEnabled) && (ThresholdMl > 0) && (DispenseMl > 0))
					{
						if ((_Parent?.Parent?.LocalData?.DailyDispensedAmountList != null) && (_Parent.Parent.LocalData.DailyDispensedAmountList.Count > 0))
						{
							// The window starts at midnight of the day AlarmTime ago. For example,
							// at 14:00 on day 10 with 5 days, it covers days 5 through 10, which
							// is six calendar dates.
							DateTime myFirstDay = (DateTime.Now - AlarmTime).Date;
							Double mustBeDispensed = 0;
							try
							{
								var daysDispenses = ((IEnumerable<ICircuitLocalDataDispensedAmountItem>)_Parent.Parent.LocalData.DailyDispensedAmountList)?.Where((item) => { return item.DateTime.Date >= myFirstDay; });
								if ((daysDispenses != null) && (daysDispenses.Count() > 0))
								{
									mustBeDispensed = daysDispenses.Sum((item) => { return item.Ml; });
								}
							}
							catch (Exception e)
							{
								_Log.Error("Runtime error", e);
								throw;
							}
							// If no entries fall in the window, the sum stays 0, so the purge is
							// needed while any history exists. For example, with a threshold of
							// 100, 60 ml dispensed in the window makes IsNeeded true.
							ret = (mustBeDispensed < ThresholdMl);
						}
					}
				}
				catch (Exception e)
				{
					// Errors, including the inner one that is logged and rethrown, end here and
					// report false instead of propagating.
					ret = false;
					_Log.Error("Runtime error", e);
				}
				return ret;
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public TELREVEXPurgeDispensingCanItemCircuit GetDispensingCanItemCircuit()
		{
			try
			{
				ICircuit circuit = Parent.Parent;
				ICanister canister = circuit.ParentCanister;
				TELREVEXCalibrationData circuitCalibration = circuit.Calibration as TELREVEXCalibrationData;
				var colorantSW = 1.0;
				// The colorant SW stays 1.0 when the circuit has no canister or the canister is
				// not associated.
				if ((canister != null) && (!canister.Association.IsNotAssociated))
				{
					colorantSW = canister.Association.ColorantSW;
				}
				// Parent and Parent.Parent must be set, otherwise the dereference throws and the
				// exception is logged and rethrown.
				TELREVEXPurgeDispensingCanItemCircuit retVal = new TELREVEXPurgeDispensingCanItemCircuit() { Circuit = circuit, DispensingType = E_DispensingType.Purge };
				retVal.Amount = new hDispensingAmount() { ColorantSW = colorantSW };
				// The calibration must be TELREVEXCalibrationData. Otherwise the cast gives null and
				// this call throws, and the error is logged and rethrown.
				retVal.DispenserCalibrationInfo = circuitCalibration.GetVolumetricItemForFormula(DispenseMl);
				retVal.Amount.RequiredAmount.IsAmountByWeight = false;
				retVal.Amount.RequiredAmount.Ml = DispenseMl;
				return retVal;
			}
			catch (Exception e)
			{
				_Log.Error("Runtime error", e);
				throw;
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public TELREVEXPurgeDispensingCanItem GetDispensingCanItem()
		{
			try
			{
				TELREVEXPurgeDispensingCanItem retVal = new TELREVEXPurgeDispensingCanItem();
				// The can item takes its amount from its children, so the single circuit item
				// added below determines the total.
				retVal.Amount.RequiredAmount.InheritChildsAmount = true;
				TELREVEXPurgeDispensingCanItemCircuit canCircuit = GetDispensingCanItemCircuit();
				if (canCircuit != null)
				{
					if (canCircuit.Circuit.ParentCanister != null)
						retVal.ComponentInfo = canCircuit.Circuit.ParentCanister.Association;
					retVal.DispensingType = E_DispensingType.Purge;
					retVal.Add(canCircuit);
				}
				else
				{
					retVal = null;
				}
				return retVal;
			}
			catch (Exception e)
			{
				_Log.Error("Runtime error", e);
				throw;
			}
		}
		public Boolean FromXElement(XElement pArgs)
		{
			Boolean ret = false;
			try
			{
				if (pArgs != null)
				{
					XElement data = pArgs;
					// The argument may be the class element itself or a parent that contains it.
					if (!pArgs.Name.LocalName.Equals(ClassName)) data = pArgs.Element(ClassName);
					IsEnabled = (Boolean?)data.Element("IsEnabled") ?? false;
					ThresholdMl = (Double?)data.Element("ThresholdMl") ?? 100;
					AlarmTime = (TimeSpan?)data.Element("AlarmTime") ?? new TimeSpan(5, 0, 0, 0);
					DispenseMl = (Double?)data.Element("DispenseMl") ?? 100;
					DispenseSpeedPerc = (Double?)data.Element("DispenseSpeedPerc") ?? 50;
				}
				ret = true;
			}
			catch (Exception e)
			{

				_Log.Error("Runtime error", e);
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public XElement ToXElement()
		{
			XElement xe = null;
			try
			{
				// IsNeeded is computed from live data, so it is not saved.
				xe = new XElement(ClassName,
					new XElement("IsEnabled", _IsEnabled),
					new XElement("ThresholdMl", _ThresholdMl),
					new XElement("AlarmTime", _AlarmTime),
					new XElement("DispenseMl", _DispenseMl),
					new XElement("DispenseSpeedPerc", _DispenseSpeedPerc));
			}
			catch (Exception e)
			{
				_Log.Error("Runtime error", e);
				xe = null;
			}
			return xe;
		}
	}
}
