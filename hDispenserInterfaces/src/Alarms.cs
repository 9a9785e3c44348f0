using System;
using System.ComponentModel;
using System.Linq;
using velveVex;

namespace hDispenserInterfaces
{
	/// <summary>
	/// Connects one alarm (Parent) to one flag of a source object: when the source raises
	/// PropertyChanged for PropertyName, the flag is read and copied into Parent.IsOn.
	/// </summary>
	public class hAlarmFlagSource : IAlarmFlagSource
	{
		ILog _Log;
		IHasGetFlag _Source;
		bool _CatchPropertyChanged = true;
		
		
		public hAlarmFlagSource()
		{
			_Log = LogManager.GetLogger(this.GetType().Name);
		}
		/// <summary>
		/// The alarm for which this is its source
		/// </summary>    
		public IAlarm Parent { get; set; } // should not be set in this class, but when the owner starts everything


		/// <summary>
		/// The flag from the source to be read
		/// </summary>
		public int Flag { get; set; }
		/// <summary>
		/// The source
		/// </summary>
		public IHasGetFlag Source
		{
			get { return _Source; }
			set
			{
				try
				{
					// Assigning the same source again does nothing, so the handler is never
					// attached twice.
					if (_Source != value)
					{
						// remove the PropertyChanged from the old source
						if (_Source != null && _Source != null)
						{
							try
							{
								_Source.PropertyChanged -= FlagSource_PropertyChanged;
							}
							catch
							{
							}
						}

						// The old handler is detached before the field changes, so the previous
						// source no longer drives this alarm.
						_Source = value;

						// add the PropertyChanged to the new source
						if (_Source != null && CatchPropertyChanged)
						{
							try
							{
								_Source.PropertyChanged += FlagSource_PropertyChanged;
							}
							catch
							{
							}
						}
					}
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// A value determining whether he alarm catches changes in the peroperty of its source
		/// </summary>
		public bool CatchPropertyChanged
		{
			// Reports false while no source is set, even if catching is enabled; the stored wish
			// is kept and applied when a source is assigned.
			get { return _CatchPropertyChanged && _Source != null && _Source != null; }
			set
			{
				try
				{
					if (_CatchPropertyChanged != value)
					{
						// The field is updated before attaching or detaching; with no source, only
						// the stored value changes.
						_CatchPropertyChanged = value;

						// Register or remove the handler on the source
						if (_Source != null)
						{
							if (_CatchPropertyChanged)
							{
								try
								{
									_Source.PropertyChanged += FlagSource_PropertyChanged;
								}
								catch
								{
								}
							}
							else
							{
								try
								{
									_Source.PropertyChanged -= FlagSource_PropertyChanged;
								}
								catch
								{
								}
							}

						}
					}
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// The name of the property to check for catching the flag
		/// </summary>
		public string PropertyName { get; set; }

		/// <summary>
		/// Gets the flag from the source
		/// </summary>
		public bool GetFlagOnSource()
		{
			bool ret = false;
			try
			{
				// Check the flag of this motor (whether it is stall)
				if (_Source != null)
				{
					// Without a source the flag reads as false, and any exception from the source
					// also yields false, so a failing read switches the alarm off.
					ret = _Source.GetFlag(Flag);
				}
			}
			catch (Exception ex)
			{
				ret = false;
				_Log.Error("Runtime error", ex);
			}

			return ret;

		}

		//###########################################################################################################
		//
		//																								Event Handlers
		//
		//###########################################################################################################
		/// <summary>
		/// Event raised from the source telling something changed
		/// </summary>
		private void FlagSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// this should have the name of the property that changed
				if (e.PropertyName.Equals(PropertyName))
				{
					// first be sure I know who called it
					if (Parent != null)
					{
						// Setting IsOn on an hAlarmEvent acts as a state transition, not a plain
						// assignment, so a cleared flag may leave the alarm waiting for
						// acknowledgement.
						Parent.IsOn = GetFlagOnSource(); // get the flag from the source and set the alarm value
					}
				}
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
	}

	/// <summary>
	/// One occurrence of an alarm, carrying its own status, time and details, plus whether it is
	/// the latest occurrence for BaseAlarm.
	/// </summary>
	public class hAlarmEvent : hAlarm, IAlarmEvent 
	{
		// single event in case of a single alarm
		E_AlarmStatus _Status = E_AlarmStatus.Off;
		IAlarm _BaseAlarm = null;
		DateTime _DateTime = DateTime.MinValue;
		string _Details = "";
		bool _IsLastEventForThisAlarm = true;
		
		public hAlarmEvent()
		{
		}
		
		/// <summary>
		/// Parent
		/// </summary>
		public IAlarm BaseAlarm
		{
			get { return _BaseAlarm; }
			set
			{
				if (_BaseAlarm != value)
				{
					_BaseAlarm = value;
					OnPropertyChanged("BaseAlarm");
				}
			}
		}

		/// <summary>
		/// Status of the alarm event
		/// </summary>
		public E_AlarmStatus Status
		{
			get { return _Status; }
			set
			{
				if (value != _Status)
				{
					_Status = value;

					OnPropertyChanged("Status");
					// IsOn is derived from Status, so listeners bound to IsOn are told too.
					OnPropertyChanged("IsOn");
				}
			}
		}

		/// <summary>
		/// A value reflecting the current state of this event/alarm, i.e. if status == E_AlarmStatus.On then true
		/// </summary>
		public override bool IsOn
		{
			// OnRecognized still counts as on: the condition persists even though the operator has
			// acknowledged it.
			get { return _Status == E_AlarmStatus.On || _Status == E_AlarmStatus.OnRecognized; }
			set
			{
				if (value == true)
				{
					// Only Off and ResettedNotRecognized move to On; On and OnRecognized stay as
					// they are, so a repeated true never drops an acknowledgement.
					switch (_Status)
					{
						case E_AlarmStatus.Off:
							{
								Status = E_AlarmStatus.On;
								break;
							}
						case E_AlarmStatus.ResettedNotRecognized:
							{
								Status = E_AlarmStatus.On;
								break;
							}
					}
				}
				else
				{
					// Clearing an unacknowledged alarm keeps it visible as ResettedNotRecognized;
					// only an acknowledged one goes straight to Off.
					switch (_Status)
					{
						case E_AlarmStatus.On: 
							{
								Status = E_AlarmStatus.ResettedNotRecognized;
								break;
							}
						case E_AlarmStatus.OnRecognized:
							{
								Status = E_AlarmStatus.Off;
								break;
							}
					}
				}
			}
		}
		/// <summary>
		/// Event date and time
		/// </summary>
		public DateTime DateTime
		{
			get { return _DateTime; }
			set
			{
				if (value != _DateTime)
				{
					_DateTime = value;
					OnPropertyChanged("DateTime");
				}
			}
		}
		/// <summary>
		/// Detaild of the event
		/// </summary>
		public string Details
		{
			get { return _Details; }
			set
			{
				if (_Details != value)
				{
					_Details = value;
					OnPropertyChanged("Details");
				}
			}
		}

		/// <summary>
		/// A propery determines whether this event is the last event for its alarm 
		/// </summary>
		public bool IsLastEventForThisAlarm
		{
			get { return _IsLastEventForThisAlarm; }
			set
			{
				if (_IsLastEventForThisAlarm != value)
				{
					_IsLastEventForThisAlarm = value;
					OnPropertyChanged("IsLastEventForThisAlarm");
				}
			}
		}

		/// <summary>
		/// Recognizes alarm message
		/// </summary>
		public void Recognize()
		{
			try
			{
				// Acknowledging is the other half of the cycle: On becomes OnRecognized and
				// ResettedNotRecognized becomes Off, so every alarm ends in Off only after both
				// the flag clears and the operator recognizes it.
				switch (_Status)
				{
					case E_AlarmStatus.On:
						Status = E_AlarmStatus.OnRecognized;
						break;
					case E_AlarmStatus.ResettedNotRecognized:
						Status = E_AlarmStatus.Off;
						break;
					case E_AlarmStatus.Off:
						break;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// ToString implementation
		/// </summary>
		public override string ToString()
		{
			try
			{
				return String.Format("ID={0}, Code={1}, Status={2}, DateTime={3}, Type={4}, IsBlocking={5}",
					ID,
					Code,
					Status,
					DateTime,
					Type,
					IsBlocking);
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				throw;
			}
		}
	}
}
