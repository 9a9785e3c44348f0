/*
 * Holds one named purge program made of TELREVEXPurgeStep children, together with the alarm that
 * decides when the program is due. Setting Parent ties the item to its settings and resolves the
 * display units from the owning dispenser. Child steps get this item as their parent whenever they
 * are added. GetDispensingCanItem concatenates the circuit items produced by every step into one
 * purge can item. FromXElement rebuilds the steps from XML, and ToXElement writes them back.
 */
using hDispenserInterfaces;
using syriRo.Protocol;
using hStorageManagementPCL;
using hUnitConverter;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
	public class TELREVEXPurgeSettingsItem : hSynchronizableBaseItem<TELREVEXPurgeStep>, IXElementSerializableItem
	{
		String _Name = "";
		/// <summary>
		/// The default alarm is 20 hours, and FromXElement uses the same fallback.
		/// </summary>
		TimeSpan _AlarmTime = new TimeSpan(20, 0, 0);
		Boolean _IsAlarmEnabled = true;
		TELREVEXPurgeSettings _Parent = null;
		IUnit _HoursMinutesUnit;
		IUnit _MlUnit;
		IUnit _DaysUnit;
		IUnit _PercUnit;
		IUnit _DaysHoursUnit;
		IUnit _IntWithoutSymbolUnit;
		IUnit _StepsUnit;
		IUnit _SecondsUnit;
		IUnit _RpmUnit;
		Boolean _RecoverProduct = false;
		/// <summary>
		/// 
		/// </summary>
		public TELREVEXPurgeSettingsItem() { }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pParent"></param>
		public TELREVEXPurgeSettingsItem(TELREVEXPurgeSettings pParent) { Parent = pParent; }
		/// <summary>
		/// 
		/// </summary>
		public TELREVEXPurgeSettings Parent
		{
			get { return _Parent; }
			internal set
			{
				if (_Parent != value)
				{
					_Parent = value;
					OnPropertyChanged("Parent");
					// Units are resolved only when Parent changes. An item built with the
					// parameterless constructor keeps null units until a parent is assigned.
					InitializeUnits();
				}
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public String Name
		{
			get { return _Name; }
			set
			{
				if (_Name != value)
				{
					_Name = value;
					OnPropertyChanged("Name");
				}
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public TimeSpan AlarmTime
		{
			get { return _AlarmTime; }
			set
			{
				if (_AlarmTime != value)
				{
					_AlarmTime = value;
					OnPropertyChanged("AlarmTime");
					OnPropertyChanged("AlarmTimeDays");
					OnPropertyChanged("AlarmTimeHours");
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public Int32 AlarmTimeDays
		{
			get { return AlarmTime.Days; }
			set
			{
				if (AlarmTimeDays != value)
				{
					// The span is rebuilt from days and hours only, so any minutes or seconds in
					// AlarmTime are dropped.
					AlarmTime = new TimeSpan(value, AlarmTimeHours, 0, 0);
				}
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public Int32 AlarmTimeHours
		{
			get { return AlarmTime.Hours; }
			set
			{
				if (AlarmTimeHours != value)
				{
					// Hours of 24 or more roll over into days through the TimeSpan constructor.
					// For example, 1 day with Hours set to 30 becomes 2 days and 6 hours.
					AlarmTime = new TimeSpan(AlarmTimeDays, value, 0, 0);
				}
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public Boolean IsAlarmEnabled
		{
			get { return _IsAlarmEnabled; }
			set
			{
				if (_IsAlarmEnabled != value)
				{
					_IsAlarmEnabled = value;
					OnPropertyChanged("IsAlarmEnabled");
				}
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public Boolean RecoverProduct
		{
			get { return _RecoverProduct; }
			set
			{
				if (_RecoverProduct != value)
				{
					_RecoverProduct = value;
					OnPropertyChanged("RecoverProduct");
				}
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
					if ((IsAlarmEnabled) && (Parent != null) && (Parent.Parent != null))
					{
						// The program is due once the time since the circuit's last dispense
						// reaches AlarmTime. Missing LocalData throws, and that exception is
						// logged and reported as false.
						ret = ((DateTime.Now - Parent.Parent.LocalData.LastDispenseDateTime) >= AlarmTime);
					}
				}
				catch (Exception e)
				{
					ret = false;
					_Log.Error("Runtime error", e);
				}
				return ret;
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public IUnit HoursMinutesUnit { get { return this._HoursMinutesUnit; } }
		/// <summary>
		/// 
		/// </summary>
		public IUnit MlUnit { get { return this._MlUnit; } }
		/// <summary>
		/// 
		/// </summary>
		public IUnit DaysUnit { get { return this._DaysUnit; } }
		/// <summary>
		/// 
		/// </summary>
		public IUnit PercUnit { get { return this._PercUnit; } }
		/// <summary>
		/// 
		/// </summary>
		public IUnit DaysHoursUnit { get { return this._DaysHoursUnit; } }
		/// <summary>
		/// 
		/// </summary>
		public IUnit IntWithoutSymbolUnit { get { return this._IntWithoutSymbolUnit; } }
		/// <summary>
		/// 
		/// </summary>
		public IUnit StepsUnit { get { return this._StepsUnit; } }
		/// <summary>
		/// 
		/// </summary>
		public IUnit SecondsUnit { get { return this._SecondsUnit; } }
		/// <summary>
		/// 
		/// </summary>
		public IUnit RpmUnit { get { return this._RpmUnit; } }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void OnChilds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				base.OnChilds_CollectionChanged(sender, e);
				if (e.NewItems != null)
				{
					// Each added step gets this item as its Parent. A non-step item makes the cast
					// yield null, and the resulting exception is logged and swallowed.
					foreach (var item in e.NewItems)
					{
						(item as TELREVEXPurgeStep).Parent = this;
					}
				}
				OnPropertyChanged("CastedChilds");
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public IEnumerable<TELREVEXPurgeDispensingCanItemCircuit> GetDispensingCanItemCircuit()
		{
			try
			{
				List<TELREVEXPurgeDispensingCanItemCircuit> retVal = new List<TELREVEXPurgeDispensingCanItemCircuit>();
				// The results keep the child order, and each step may contribute any number of
				// circuit items, including none.
				foreach (TELREVEXPurgeStep step in Childs)
				{
					retVal.AddRange(step.GetDispensingCanItemCircuit());
				}
				return retVal;
			}
			catch (Exception e)
			{
				_Log.Error("Runtime error", e);
				throw;
			}
		}
		public TELREVEXPurgeDispensingCanItem GetDispensingCanItem()
		{
			try
			{
				TELREVEXPurgeDispensingCanItem retVal = new TELREVEXPurgeDispensingCanItem();
				retVal.Amount.RequiredAmount.InheritChildsAmount = true;
				IEnumerable<TELREVEXPurgeDispensingCanItemCircuit> circuits = GetDispensingCanItemCircuit();
				// With no circuit items, null is returned instead of an empty can item.
				if (circuits.Count() > 0)
				{
					// The component info and colorant SW come from the first circuit's canister
					// only. That canister must be present, otherwise the exception is logged and
					// rethrown.
					ICanisterAssociation association = circuits.First().Circuit.ParentCanister.Association;
					retVal.ComponentInfo = association;
					retVal.Amount.ColorantSW = association.ColorantSW;
					retVal.DispensingType = E_DispensingType.Purge;
					foreach (TELREVEXPurgeDispensingCanItemCircuit circuit in circuits)
					{
						retVal.Add(circuit);
					}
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
		void InitializeUnits()
		{
			try
			{
				// The units are left unchanged when the dispenser is not an hVirtualDispenser or
				// has no BaseUnits.
				hDispenserInterfaces.hVirtualDispenser vDispenser = Parent?.Parent?.ParentDispenser as hDispenserInterfaces.hVirtualDispenser;
				if ((vDispenser != null) && (vDispenser.BaseUnits != null))
				{
					_HoursMinutesUnit = vDispenser.BaseUnits.HoursMinutesUnit;
					_MlUnit = vDispenser.BaseUnits.MillilitersUnit;
					_DaysUnit = vDispenser.BaseUnits.DaysUnit;
					_PercUnit = vDispenser.BaseUnits.PercUnit;
					_DaysHoursUnit = vDispenser.BaseUnits.DaysHoursUnit;
					_IntWithoutSymbolUnit = vDispenser.BaseUnits.IntWithoutSymbolUnit;
					_StepsUnit = vDispenser.BaseUnits.StepsUnit;
					_SecondsUnit = vDispenser.BaseUnits.SecondsUnit;
					_RpmUnit = vDispenser.BaseUnits.RpmUnit;
				}
			}
			catch (Exception e)
			{
				_Log.Error("Runtime error", e);
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="pArgs"></param>
		/// <returns></returns>
		public Boolean FromXElement(XElement pArgs)
		{
			Boolean ret = false;
			try
			{
				XElement data = pArgs;
				// A Name element is required, because reading its Value fails otherwise and the
				// method returns false. Properties set before a failure keep their new values.
				if (!pArgs.Name.LocalName.Equals(ClassName)) data = pArgs.Element(ClassName);
				this.Name = data.Element("Name").Value;
				this.AlarmTime = (TimeSpan?)data.Element("AlarmTime") ?? new TimeSpan(20, 0, 0);
				this.IsAlarmEnabled = (Boolean?)data.Element("IsAlarmEnabled") ?? true;
				this.RecoverProduct = (Boolean?)data.Element("RecoverProduct") ?? false;
				var stepsData = data.Element("PurgeSettingsItemSteps");
				// Existing steps are cleared first, so loading replaces the program instead of
				// appending to it.
				this.ResetChilds();
				if (stepsData != null)
				{
					foreach (var myStepNode in stepsData.Elements())
					{
						// Each step is added with its Parent already set and is then filled from
						// its own XML node.
						this.AddChild(new TELREVEXPurgeStep() { Parent = this });
						this.Childs.Last().FromXElement(myStepNode);
					}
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
				xe = new XElement(ClassName,
				new XElement("Name", this._Name),
				new XElement("AlarmTime", _AlarmTime),
					new XElement("IsAlarmEnabled", _IsAlarmEnabled),
						new XElement("RecoverProduct", _RecoverProduct));
				// The steps wrapper is written only when steps exist. FromXElement treats a
				// missing wrapper as an empty program.
				if (HasChilds)
				{
					xe.Add(new XElement("PurgeSettingsItemSteps",
						this.Childs.Select((myItem) => { return myItem.ToXElement(); })));
				}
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
