/*
 * Models a device timer area holding one on time and nine off times, each stored in milliseconds
 * and also exposed as TimeSpan, as list views and as bytes. An instance either stands for one
 * board and uses its own fields, or fronts a group of child instances that the base class holds. A
 * group read returns the value of its only child, or -1 when there are several children. A group
 * write stores the value locally and passes it to every child. FromTELREVEXByteArray feeds device
 * bytes through the normal setters, and PopulateWriteAreaByteArray writes the same values back in
 * the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using hStorageManagementPCL;

using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{


	/// <summary>
	/// The generic argument is this class itself, and the property code casts every entry of Childs
	/// to this type.
	/// </summary>
	public class TELREVEXWriteTimersArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteTimersArgs>
	{
		/// <summary>
		/// Backing fields are read only when the instance has no children, but setters update them
		/// in every case, and the setters compare new values against them.
		/// </summary>
		private int _TimerOnMsec;
		private int _TimerOffAg01Msec;
		private int _TimerOffAg02Msec;
		private int _TimerOffAg03Msec;
		private int _TimerOffExtOut01Msec;
		private int _TimerOffExtOut02Msec;
		private int _TimerOffExtOut03Msec;
		private int _TimerOffExtOut04Msec;
		private int _TimerOffExtOut05Msec;
		private int _TimerOffExtOut06Msec;

		#region Class init

		/// <summary>
		/// Passes a null driver, so RefreshDrv keeps its base-class value; while it stays null,
		/// IsAvailableOnThisBoard reports false.
		/// </summary>
		public TELREVEXWriteTimersArgs()
			: this((hTELREVEXBoardCmdDrv)null)
		{
		}
		public TELREVEXWriteTimersArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
		{
			// A null argument leaves RefreshDrv untouched instead of assigning null.
			if (pRefreshDrv != null)
				this.RefreshDrv = pRefreshDrv;
		}

		#endregion

		#region Property

		/// <summary>
		/// On time in milliseconds. It is not part of TimerOffMSecList, so changing it raises only
		/// its own two notifications.
		/// </summary>
		public int TimerOnMsec
		{
			get
			{
				// Any child count other than one yields -1, so a group of three boards that all
				// hold 500 still reads -1.
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOnMsec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOnMsec;
				return lRis;
			}
			set
			{
				// The check compares against this object's own field, not the getter, so writing
				// the value last written to this object again skips both the pass to children and
				// the notifications.
				if (_TimerOnMsec != value)
				{
					_TimerOnMsec = value;
					// Each child receives the value through its own setter, so nested groups pass
					// it further down and every child raises its own notifications.
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOnMsec = value;
					// TimerOn is notified as well because it is computed from this value on each
					// read.
					OnPropertyChanged("TimerOnMsec");
					OnPropertyChanged("TimerOn");
				}
			}

		}
		/// <summary>
		/// TimeSpan view of TimerOnMsec: 1500 reads as 1.5 seconds, and the -1 of a multi-board
		/// group reads as minus one millisecond.
		/// </summary>
		public TimeSpan TimerOn
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOnMsec);
				}
				catch (Exception ex)
				{
					// Logged and rethrown, so callers still receive the exception.
					_Log.Error("Runtime error", ex);
					throw;
				}

			}
			set
			{
				try
				{
					// The cast truncates TotalMilliseconds, so 2.7 ms stores 2 and any span
					// shorter than one millisecond stores 0.
					this.TimerOnMsec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// First of the nine off times, at index 0 in both list views and at byte offset 4. It
		/// follows the same group rules as TimerOnMsec.
		/// </summary>
		public int TimerOffAg01Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffAg01Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffAg01Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffAg01Msec != value)
				{
					_TimerOffAg01Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffAg01Msec = value;
					// Both list views are notified because they are rebuilt from this value on
					// every read.
					OnPropertyChanged("TimerOffAg01Msec");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffAg01");
				}
			}
		}

		/// <summary>
		/// Same conversion and truncation as TimerOn.
		/// </summary>
		public TimeSpan TimerOffAg01
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffAg01Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					this.TimerOffAg01Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Index 1 in the list views, byte offset 8.
		/// </summary>
		public int TimerOffAg02Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffAg02Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffAg02Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffAg02Msec != value)
				{
					_TimerOffAg02Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffAg02Msec = value;
					OnPropertyChanged("TimerOffAg02Msec");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffAg02");
				}
			}
		}
		public TimeSpan TimerOffAg02
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffAg02Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}


			}
			set
			{
				try
				{
					this.TimerOffAg02Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}

		}

		/// <summary>
		/// Index 2 in the list views, byte offset 12.
		/// </summary>
		public int TimerOffAg03Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffAg03Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffAg03Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffAg03Msec != value)
				{
					_TimerOffAg03Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffAg03Msec = value;
					OnPropertyChanged("TimerOffAg03Msec");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffAg03");
				}
			}
		}
		public TimeSpan TimerOffAg03
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffAg03Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					this.TimerOffAg03Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Index 3 and byte offset 16; the six ExtOut timers fill indexes 3 to 8, after the three
		/// Ag timers.
		/// </summary>
		public int TimerOffExtOut01Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffExtOut01Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffExtOut01Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffExtOut01Msec != value)
				{
					_TimerOffExtOut01Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffExtOut01Msec = value;
					OnPropertyChanged("TimerOffExtOut01Msec");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffExtOut01");
				}
			}
		}
		public TimeSpan TimerOffExtOut01
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffExtOut01Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					this.TimerOffExtOut01Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Index 4 in the list views, byte offset 20.
		/// </summary>
		public int TimerOffExtOut02Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffExtOut02Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffExtOut02Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffExtOut02Msec != value)
				{
					_TimerOffExtOut02Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffExtOut02Msec = value;
					OnPropertyChanged("TimerOffExtOut02Msec");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffExtOut02");
				}
			}
		}
		public TimeSpan TimerOffExtOut02
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffExtOut02Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					this.TimerOffExtOut02Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}

		}

		/// <summary>
		/// Index 5 in the list views, byte offset 24.
		/// </summary>
		public int TimerOffExtOut03Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffExtOut03Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffExtOut03Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffExtOut03Msec != value)
				{
					_TimerOffExtOut03Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffExtOut03Msec = value;
					OnPropertyChanged("TimerOffExtOut03Msec");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffExtOut03");
				}
			}
		}
		public TimeSpan TimerOffExtOut03
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffExtOut03Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					this.TimerOffExtOut03Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}

		}

		/// <summary>
		/// Index 6 in the list views, byte offset 28.
		/// </summary>
		public int TimerOffExtOut04Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffExtOut04Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffExtOut04Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffExtOut04Msec != value)
				{
					_TimerOffExtOut04Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffExtOut04Msec = value;
					OnPropertyChanged("TimerOffExtOut04Msec");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffExtOut04");
				}
			}
		}
		public TimeSpan TimerOffExtOut04
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffExtOut04Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					this.TimerOffExtOut04Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}

		}

		/// <summary>
		/// Index 7 in the list views, byte offset 32.
		/// </summary>
		public int TimerOffExtOut05Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffExtOut05Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffExtOut05Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffExtOut05Msec != value)
				{
					_TimerOffExtOut05Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffExtOut05Msec = value;
					OnPropertyChanged("TimerOffExtOut05Msec");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffExtOut05");
				}
			}
		}
		public TimeSpan TimerOffExtOut05
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffExtOut05Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					this.TimerOffExtOut05Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}

		}

		/// <summary>
		/// Index 8, the last off timer, at byte offset 36.
		/// </summary>
		public int TimerOffExtOut06Msec
		{
			get
			{
				int lRis = -1;
				if (this.HasChilds)
				{
					if (Childs.Count == 1)
						lRis = ((TELREVEXWriteTimersArgs)(Childs[0])).TimerOffExtOut06Msec;
					else
						lRis = -1;
				}
				else
					lRis = _TimerOffExtOut06Msec;
				return lRis;
			}
			set
			{
				if (_TimerOffExtOut06Msec != value)
				{
					_TimerOffExtOut06Msec = value;
					if (this.HasChilds)
						foreach (TELREVEXWriteTimersArgs lChild in Childs)
							lChild.TimerOffExtOut06Msec = value;
					OnPropertyChanged("TimerOffExtOut06Msec");
					OnPropertyChanged("TimerOffMSecList");
					OnPropertyChanged("TimerOffList");
					OnPropertyChanged("TimerOffExtOut06");
				}
			}
		}
		public TimeSpan TimerOffExtOut06
		{
			get
			{
				try
				{
					return new TimeSpan(0, 0, 0, 0, this.TimerOffExtOut06Msec);
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					this.TimerOffExtOut06Msec = (int)value.TotalMilliseconds;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}

		}


		/// <summary>
		/// Each read builds a new list, so editing the returned list changes nothing; to change the
		/// timers, assign a whole list back through the setter.
		/// </summary>
		public List<int> TimerOffMSecList
		{
			get
			{
				List<int> lRis = new List<int>();
				lRis.Add(this.TimerOffAg01Msec);
				lRis.Add(this.TimerOffAg02Msec);
				lRis.Add(this.TimerOffAg03Msec);
				lRis.Add(this.TimerOffExtOut01Msec);
				lRis.Add(this.TimerOffExtOut02Msec);
				lRis.Add(this.TimerOffExtOut03Msec);
				lRis.Add(this.TimerOffExtOut04Msec);
				lRis.Add(this.TimerOffExtOut05Msec);
				lRis.Add(this.TimerOffExtOut06Msec);
				return lRis;
			}
			set
			{
				try
				{
					// All nine slots are visited: missing positions and a null list write 0, and
					// entries past the ninth are ignored. For [100, 200], the Ag timers become
					// 100, 200 and 0, and every ExtOut timer becomes 0.
					for (int i = 0; i < 9; i++)
					{
						int ValToSet = 0;
						if (value != null && value.Count > i)
							ValToSet = (value[i]);
						switch (i)
						{
							case 0:
								this.TimerOffAg01Msec = ValToSet;
								break;
							case 1:
								this.TimerOffAg02Msec = ValToSet;
								break;
							case 2:
								this.TimerOffAg03Msec = ValToSet;
								break;
							case 3:
								this.TimerOffExtOut01Msec = ValToSet;
								break;
							case 4:
								this.TimerOffExtOut02Msec = ValToSet;
								break;
							case 5:
								this.TimerOffExtOut03Msec = ValToSet;
								break;
							case 6:
								this.TimerOffExtOut04Msec = ValToSet;
								break;
							case 7:
								this.TimerOffExtOut05Msec = ValToSet;
								break;
							case 8:
								this.TimerOffExtOut06Msec = ValToSet;
								break;
						}
					}
					// Raised even when no slot changed, because the per-timer setters notify only
					// on a real change.
					this.OnPropertyChanged("TimerOffList");
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Built from TimerOffMSecList, so a group with several children yields nine entries of
		/// minus one millisecond.
		/// </summary>
		public List<TimeSpan> TimerOffList
		{
			get
			{
				try
				{
					List<TimeSpan> lRis = new List<TimeSpan>();
					foreach (int lMsec in TimerOffMSecList)
						lRis.Add(new TimeSpan(0, 0, 0, 0, lMsec));
					return lRis;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}
			set
			{
				try
				{
					// A null list is passed on as null, which TimerOffMSecList turns into zero for
					// all nine timers.
					if (value != null)
					{
						List<int> lTmp = new List<int>();
						// Each span is truncated to whole milliseconds before the int setters run.
						foreach (TimeSpan lTime in value)
							lTmp.Add((int)lTime.TotalMilliseconds);
						this.TimerOffMSecList = lTmp;
					}
					else
						this.TimerOffMSecList = null;
				}
				catch (Exception ex)
				{
					_Log.Error("Runtime error", ex);
					throw;
				}
			}

		}

		/// <summary>
		/// A group always reports false. A single board reports true only when its index lies
		/// within RefreshDrv.SPDrv, its version is not null and that version's HasTimers is true.
		/// </summary>
		public override bool IsAvailableOnThisBoard
		{
			get
			{
				bool lRis = false;
				try
				{
					if (!HasChilds)
					{
						// Both bounds are checked before SPDrv is indexed, and a null driver or a
						// null SPDrv fails the test through the null-conditional operator.
						if (this.BoardIndex >= 0 && (RefreshDrv?.SPDrv != null && (BoardIndex) < RefreshDrv.SPDrv.Count))
						{
							TelrevexSTMGetVersionResult lVersion = RefreshDrv.SPDrv[BoardIndex].Version;
							if (lVersion != null)
							{
								lRis = lVersion.HasTimers;
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Errors are logged and reported as not available instead of being thrown.
					_Log.Error("Runtime error", ex);
					lRis = false;
				}
				return lRis;
			}
		}

		#endregion

		#region ISAETProtocolHookAbsWriteArea Membri di

		/// <summary>
		/// Reads ten 4-byte ints at offsets 0 to 36 through the normal setters, so on a group the
		/// values reach every child and raise notifications.
		/// </summary>
		public override bool FromTELREVEXByteArray(hCommunicationProtocol.TELREVEX.TelrevexSTMReadAreaResult pTELREVEXResult)
		{
			bool lRis = false;
			try
			{
				// Timers are set one after another, so an exception part way through leaves the
				// earlier timers updated while the method returns false.
				this.TimerOnMsec = pTELREVEXResult.GetIntFromSubByteArray(0, 4);
				this.TimerOffAg01Msec = pTELREVEXResult.GetIntFromSubByteArray(4, 4);
				this.TimerOffAg02Msec = pTELREVEXResult.GetIntFromSubByteArray(8, 4);
				this.TimerOffAg03Msec = pTELREVEXResult.GetIntFromSubByteArray(12, 4);
				this.TimerOffExtOut01Msec = pTELREVEXResult.GetIntFromSubByteArray(16, 4);
				this.TimerOffExtOut02Msec = pTELREVEXResult.GetIntFromSubByteArray(20, 4);
				this.TimerOffExtOut03Msec = pTELREVEXResult.GetIntFromSubByteArray(24, 4);
				this.TimerOffExtOut04Msec = pTELREVEXResult.GetIntFromSubByteArray(28, 4);
				this.TimerOffExtOut05Msec = pTELREVEXResult.GetIntFromSubByteArray(32, 4);
				this.TimerOffExtOut06Msec = pTELREVEXResult.GetIntFromSubByteArray(36, 4);
				lRis = true;
			}
			catch
			{
				// The exception is swallowed without logging, and only the false result signals
				// the failure.
				lRis = false;
			}
			return lRis;
		}

		public override void PopulateWriteAreaByteArray(hCommunicationProtocol.TELREVEX.TelrevexSTMWriteAreaArgs pArgs)
		{
			try
			{
				// Same layout as FromTELREVEXByteArray: TimerOnMsec at offset 0, then the nine off
				// timers in list order every 4 bytes, filling bytes 0 to 39. A group of several
				// boards writes -1 here, because that is what the getters return.
				pArgs.SetIntInSubByteArray(this.TimerOnMsec, 0, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffAg01Msec, 4, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffAg02Msec, 8, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffAg03Msec, 12, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffExtOut01Msec, 16, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffExtOut02Msec, 20, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffExtOut03Msec, 24, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffExtOut04Msec, 28, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffExtOut05Msec, 32, 4);
				pArgs.SetIntInSubByteArray(this.TimerOffExtOut06Msec, 36, 4);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Fixed device address of this area; it is the same for every board and every group.
		/// </summary>
		public override int TELREVEXAddress
		{
			get
			{
				return 1347;
			}
		}

		/// <summary>
		/// The 40 bytes that this class reads and writes lie within this count, and bytes 40 and up
		/// are not touched here.
		/// </summary>
		public override int SAETNOfBytes
		{
			get
			{
				return 50;
			}
		}

		#endregion

	}
}
