/*
 * Decides whether a purge is due because the cap of a SAETPCPRev1Dispenser circuit stayed open too
 * long, and saves and loads its settings as XML. The object reaches its circuit through
 * Parent.Parent and the dispenser through the circuit's ParentDispenser. CheckIfNeeded reads the
 * cap timestamps and the circuit's last dispense time, then stores the result in IsNeeded. That
 * stored value is reported only while IsEnabled is true.
 */
using hStorageManagementPCL;
using System;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
	public class TELREVEXCapOpenedPurgeAlarm : hSynchronizableBaseItem, IXElementSerializableItem
	{
		TELREVEXPurgeSettings _Parent = null;
		Boolean _IsEnabled = false;
		Boolean _IsNeeded = false;
		/// <summary>
		/// Default threshold of 10 minutes, the same value FromXElement falls back to when the
		/// element is missing.
		/// </summary>
		TimeSpan _AlarmTime = new TimeSpan(0, 10, 0);

		/// <summary>
		/// 
		/// </summary>
		public TELREVEXCapOpenedPurgeAlarm()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		public TELREVEXCapOpenedPurgeAlarm(TELREVEXPurgeSettings pParent)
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
				// The stored flag is masked by IsEnabled, so disabling the alarm hides a raised
				// flag without clearing it.
				return _IsNeeded && _IsEnabled;
			}
			set
			{
				if (_IsNeeded != value)
				{
					_IsNeeded = value;
					OnPropertyChanged("IsNeeded");
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public Boolean CheckIfNeeded()
		{
			try
			{
				// Once IsNeeded reads true, nothing is recomputed and the method returns true. The
				// flag stays raised until someone sets IsNeeded false or disables the alarm. A
				// missing parent chain also skips the check.
				if ((IsEnabled) && (!IsNeeded) && (_Parent != null) && (_Parent.Parent != null) && (_Parent.Parent.ParentDispenser != null))
				{
					var circuit = _Parent.Parent;
					if (circuit.ParentDispenser is syriRo.Dispenser.SAETPCPRev1Dispenser)
					{
						syriRo.Dispenser.SAETPCPRev1Dispenser dispenser = circuit.ParentDispenser as syriRo.Dispenser.SAETPCPRev1Dispenser;
						if (dispenser.Features.HasCap)
						{
							// Child 0 of the physical inputs supplies the LastCapOpened and
							// LastCapClosed timestamps.
							var capStatus = dispenser.Status.GeneralStatus.PhysicalInput.GetCastedChild(0);
							TimeSpan capOpenedTime = new TimeSpan(0);
							// DateTime.MaxValue is treated as "no recorded event". If the close is
							// later than the open, the cap is shut and the interval ends at the
							// close. Otherwise, if an open exists, the cap is still open and the
							// interval ends now.
							if ((capStatus.LastCapClosed > capStatus.LastCapOpened) && (capStatus.LastCapClosed != DateTime.MaxValue))
							{
								//Cap has been opened and closed. We take the last opening
								DateTime closedDateTime = capStatus.LastCapClosed;
								DateTime openedDateTime = DateTime.MaxValue;
								// The interval starts at the later of the cap opening and the last
								// dispense. For example, opened 10:00, dispensed 10:05 and closed
								// 10:15 give 10 minutes, which does not exceed the default 10
								// minutes.
								if (circuit.LocalData.LastDispenseDateTime < capStatus.LastCapOpened)
								{
									openedDateTime = capStatus.LastCapOpened;
								}
								else
								{
									openedDateTime = circuit.LocalData.LastDispenseDateTime;
								}
								capOpenedTime = closedDateTime - openedDateTime;
							}
							else if (capStatus.LastCapOpened != DateTime.MaxValue)
							{
								//Cap is currently opened. We take the max(current, lastDispense)
								DateTime closedDateTime = DateTime.Now;
								DateTime openedDateTime = DateTime.MaxValue;
								if (circuit.LocalData.LastDispenseDateTime < capStatus.LastCapOpened)
								{
									openedDateTime = capStatus.LastCapOpened;
								}
								else
								{
									openedDateTime = circuit.LocalData.LastDispenseDateTime;
								}
								capOpenedTime = closedDateTime - openedDateTime;
							}
							// A zero or negative interval, such as a dispense after the cap
							// closed, never raises the alarm. The comparison is strict, so an
							// interval exactly equal to AlarmTime does not raise it either.
							if ((capOpenedTime.Ticks > 0) && (capOpenedTime > AlarmTime))
							{
								IsNeeded = true;
							}
							else
							{
								IsNeeded = false;
							}
						}
					}
				}
				return IsNeeded;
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
		/// <param name="pArgs"></param>
		/// <returns></returns>
		public Boolean FromXElement(XElement pArgs)
		{
			Boolean ret = false;
			try
			{
				if (pArgs != null)
				{
					XElement data = pArgs;
					if (!pArgs.Name.LocalName.Equals(ClassName)) data = pArgs.Element(ClassName);
					// Missing elements fall back to the field defaults. A null argument leaves
					// everything unchanged and still returns true. If the class element cannot be
					// found, the resulting exception is logged and false is returned.
					IsEnabled = (Boolean?)data.Element("IsEnabled") ?? false;
					AlarmTime = (TimeSpan?)data.Element("AlarmTime") ?? new TimeSpan(0, 10, 0);
					IsNeeded = (Boolean?)data.Element("IsNeeded") ?? false;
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
				// IsNeeded is written through its getter, so a disabled alarm is saved as false.
				xe = new XElement(ClassName,
						new XElement("IsEnabled", _IsEnabled),
						new XElement("AlarmTime", _AlarmTime),
						new XElement("IsNeeded", IsNeeded));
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
