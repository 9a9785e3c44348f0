using System;
using hCommunicationProtocol;
using System.ComponentModel;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
	/// <summary>
	/// Canister manage local datas, settings, and association informations.
	/// </summary>
	public class hCanister : ICanister
	{
		/// <summary>
		/// The log.
		/// </summary>
		protected velveVex.ILog _Log;

		/// <summary>
		/// The _ parent.
		/// </summary>
		ICanisters _Parent;

		/// <summary>
		/// The index.
		/// </summary>
		int _Index;

		/// <summary>
		/// The _ local data.
		/// </summary>
		ICanisterLocalData _LocalData;

		/// <summary>
		/// The _ settings.
		/// </summary>
		ICanisterSettings _Settings;

		/// <summary>
		/// The _ association.
		/// </summary>
		ICanisterAssociation _Association;


		/// <summary>
		/// Previoues item status.
		/// </summary>
		hStorageManagementPCL.E_SynchronizableItemStatus _PreviousLocalDataStatus;
		/// <summary>
		/// Previous settings status.
		/// </summary>
		hStorageManagementPCL.E_SynchronizableItemStatus _PreviousSettingsStatus;
		/// <summary>
		/// Previous association informations status.
		/// </summary>
		hStorageManagementPCL.E_SynchronizableItemStatus _PreviousAssociationStatus;
			
		/// <summary>
		/// Initializes a new instance of the <see cref="hDispenserInterfaces.hCanister"/> class.
		/// </summary>
		public hCanister ()
		{
			
		}

		/// <summary>
		/// Gets or sets the parent.
		/// </summary>
		/// <value>The parent.</value>
		public ICanisters Parent { 
			get
			{
				return _Parent;
		}
		set
		{
				// The event is raised only on an actual change; interface values are compared by
				// reference.
				if (value != _Parent) {
					_Parent = value;
					OnPropertyChanged ("Parent");
				}
			}
		}

		/// <summary>
		/// Gets or sets the index.
		/// </summary>
		/// <value>The index.</value>
		public int Index {
			get{ 
				return _Index;
			}
			set {
				if (value != _Index) {
					_Index = value;
					OnPropertyChanged ("Index");
					// Number is derived from Index, so its change is announced as well.
					OnPropertyChanged ("Number");
				}
			}
		}

		/// <summary>
		/// Gets the number.
		/// </summary>
		/// <value>The number.</value>
		public int Number {
			get {
				// Number is the one-based form of Index; for example, Index 0 gives Number 1.
				return _Index + 1;
			}
		}

		/// <summary>
		/// Gets the level status.
		/// </summary>
		/// <value>The level status.</value>
		public E_CanisterLevelStatus LevelStatus {
			get {
				try {
					// With no local data, the status is Unknown.
					E_CanisterLevelStatus ret = E_CanisterLevelStatus.Unknown;

					if (_LocalData != null) {
						ret = _LocalData.LevelStatus;
					}

					return ret;
				} catch (Exception l_e) {
					_Log.Error ("Runtime error", l_e);
					throw;
				}
			}
		}

		/// <summary>
		/// Gets or sets the local data.
		/// </summary>
		/// <value>The local data.</value>
		public ICanisterLocalData LocalData { 
			get { return _LocalData; }
			set { 
				if (value != _LocalData) {
					_LocalData = value;
					OnPropertyChanged ("LocalData");
				}
			}
		}

		/// <summary>
		/// Gets or sets the settings.
		/// </summary>
		/// <value>The settings.</value>
		public ICanisterSettings Settings { 
			get { return _Settings; }
			set { 
				if (value != _Settings) {
					_Settings = value;
					OnPropertyChanged ("Settings");
				}
			}
		}

		/// <summary>
		/// Gets or sets the association informations.
		/// </summary>
		/// <value>The association.</value>
		public ICanisterAssociation Association { 
			get { return _Association; }
			set { 
				if (value != _Association) {
					_Association = value;
					OnPropertyChanged ("Association");
				}
			}
		}

		/// <summary>
		/// Initialize the specified parent.
		/// Must be called before any other use.
		/// </summary>
		/// <returns><c>true</c>, if initialize was successful, <c>false</c> otherwise.</returns>
		/// <param name="pParent">Parent.</param>
		public virtual bool Initialize (ICanisters pParent)
		{
			bool l_bRet = false;

			try {
				// The logger is created first so that the catch below can log any failure further
				// down, such as a null parent.
				_Log = velveVex.LogManager.GetLogger (this.GetType().Name);

				_Parent = pParent;

				// The index is the canister's position in the parent list, so the canister must
				// already be in that list before Initialize is called. The field is set directly,
				// so no PropertyChanged is raised here.
				_Index = _Parent.IndexOf (this);

				_Settings = GetNewSettingsInstance ();
				((hCanisterSettings)_Settings).Initialize (this);

				_LocalData = GetNewLocalDataInstance();
				((hCanisterLocalData)_LocalData).Initialize(this);

				_Association = new hCanisterAssociation ();
				((hCanisterAssociation)_Association).Initialize (this);

				_Log.Debug("New instance");

				l_bRet = true;
			} catch (Exception l_e) {
				_Log.Error ("Runtime error", l_e);
				l_bRet = false;
			}

			return l_bRet;
		}

		/// <summary>
		/// Gets the new settings instance.
		/// Override to implement your own settings children class
		/// </summary>
		/// <returns>The new settings instance.</returns>
		protected virtual ICanisterSettings GetNewSettingsInstance() {
			return new hCanisterSettings ();
		}

		protected virtual ICanisterLocalData GetNewLocalDataInstance() {
			return new hCanisterLocalData();
		}

		/// <summary>
		/// Sets the children status.
		/// </summary>
		/// <param name="pStatus">P status.</param>
		public void SetChildrenStatus(hStorageManagementPCL.E_SynchronizableItemStatus pStatus) {
			try 
			{
				if (_LocalData != null) {
					// Only one level of previous status is kept. A second call before
					// RestorePreviousChildrenStatus overwrites the saved values with pStatus, so
					// calls must pair one to one with restores.
					_PreviousLocalDataStatus = _LocalData.Status;
					_LocalData.Status = pStatus;
				}

				if (_Association != null) {
					_PreviousAssociationStatus = _Association.Status;
					_Association.Status = pStatus;
				}

				if (_Settings != null) {
					_PreviousSettingsStatus = _Settings.Status;
					_Settings.Status = pStatus;
				}
			} 
			catch (Exception e) {
				throw e;
			}
		}

		/// <summary>
		/// Restores the children status to the previous one.
		/// </summary>
		public void RestorePreviousChildrenStatus() {
			try {			
				if (_LocalData != null) {
					// If SetChildrenStatus was never called, the saved fields still hold the
					// enum's default value.
					_LocalData.Status = _PreviousLocalDataStatus;
				}

				if (_Settings != null) {
					_Settings.Status = _PreviousSettingsStatus;
				}

				if (_Association != null) {
					_Association.Status = _PreviousAssociationStatus;
				}
			} 
			catch (Exception l_e) {
				_Log.Error ("Runtime error", l_e);
				throw;
			}
		}

		/// <summary>
		/// Can dispense something on ml.
		/// </summary>
		/// <returns><c>true</c>, if can dispense, <c>false</c> otherwise.</returns>
		public bool CanDispense() {
			// Zero ml is passed; what zero means is decided by the local data.
			return CanDispense (0);
		}

		/// <summary>
		/// Determines whether this instance can dispense the specified pMl.
		/// </summary>
		/// <returns><c>true</c> if this instance can dispense the specified pMl; otherwise, <c>false</c>.</returns>
		/// <param name="pMl">P ml.</param>
		public bool CanDispense(double pMl) {
			// Returns false when there is no local data or the check throws.
			bool l_bRet = false;

			try {
				if (_LocalData != null) {
					l_bRet = _LocalData.CanDispense (pMl);
				}
			} catch (Exception l_e) {
				_Log.Error ("Runtime error", l_e);
				l_bRet = false;
			}

			return l_bRet;
		}

		/// <summary>
		/// Load all canister children inner files 
		/// </summary>
		/// <returns><c>true</c>, if load all children is successful, <c>false</c> otherwise.</returns>
		public bool Load() {
			return Load (true, true, true);
		}

		/// <summary>
		/// Load this canister inner files
		/// </summary>
		/// <returns><c>true</c>, if loading is successful, <c>false</c> otherwise.</returns>
		/// <param name="pSettings">P settings.</param>
		/// <param name="pLocalData">P local data.</param>
		/// <param name="pAssociation">P association.</param>
		public bool Load(bool pSettings, bool pLocalData, bool pAssociation) {
			bool l_bRet = true;

			try {
				// All requested children are attempted even after one fails, and the result is
				// false if any of them fails. A child that is null (for example after Dispose)
				// throws here; the remaining loads are then skipped and false is returned.
				if (pSettings && !Settings.Load ()) {
					l_bRet = false;
					_Log.Warn (string.Format ("Unable to load canister {0} settings file", Number));
				}

				if (pAssociation && !Association.Load ()) {
					l_bRet = false;
					_Log.Warn (string.Format ("Unable to load canister {0} association file", Number));
				}

				if (pLocalData && !LocalData.Load ()) {
					l_bRet = false;
					_Log.Warn (string.Format ("Unable to load canister {0} local data file", Number));
				}
			} catch (Exception l_e) {
				_Log.Error ("Runtime error", l_e);
				l_bRet = false;
			}

			return l_bRet;
		}

		/// <summary>
		/// Saves all canister children
		/// </summary>
		/// <returns><c>true</c>, if saving is successful, <c>false</c> otherwise.</returns>
		public bool Save() {
			return Save (true, true, true);
		}

		/// <summary>
		/// Save the parameterized canister children
		/// </summary>
		/// <returns><c>true</c>, if saving successful, <c>false</c> otherwise.</returns>
		/// <param name="pSettings">P settings.</param>
		/// <param name="pLocalData">P local data.</param>
		/// <param name="pAssociation">P association.</param>
		public bool Save(bool pSettings, bool pLocalData) {
			return Save (pSettings, pLocalData, false);
		}

		public bool Save(bool pSettings, bool pLocalData, bool pAssociation) {
			bool l_bRet = true;

			try {
				// The same rules as Load apply here. Note that the order is settings, local data,
				// association, unlike Load.
				if (pSettings && !Settings.Save ()) {
					l_bRet = false;
					_Log.Warn ("Unable to save settings");
				}

				if (pLocalData && !LocalData.Save ()) {
					l_bRet = false;
					_Log.Warn ("Unable to save local data");
				}

				if (pAssociation && !Association.Save ()) {
					l_bRet = false;
					_Log.Warn ("Unable to save association data");
				}
			} catch (Exception l_e) {
				_Log.Error ("Runtime error", l_e);
				l_bRet = false;
			}

			return l_bRet;
		}

		/// <summary>
		/// Releases all resource used by the <see cref="hDispenserInterfaces.hCanister"/> object.
		/// </summary>
		/// <remarks>Call <see cref="Dispose"/> when you are finished using the <see cref="hDispenserInterfaces.hCanister"/>. The
		/// <see cref="Dispose"/> method leaves the <see cref="hDispenserInterfaces.hCanister"/> in an unusable state. After
		/// calling <see cref="Dispose"/>, you must release all references to the <see cref="hDispenserInterfaces.hCanister"/> so
		/// the garbage collector can reclaim the memory that the <see cref="hDispenserInterfaces.hCanister"/> was occupying.</remarks>
		public void Dispose() {
			try {
				if (_LocalData != null) {
					_LocalData.Dispose();
					// Fields are cleared so that a repeated Dispose does nothing. Afterwards
					// LevelStatus reports Unknown and CanDispense returns false.
					_LocalData = null;
				}

				if (_Settings != null) {
					_Settings.Dispose();
					_Settings = null;
				}

				if (_Association != null) {
					_Association.Dispose();
					_Association = null;
				}
			} catch (Exception e) {
				_Log.Error ("Runtime error", e);
				throw;
			}
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public ICanister Clone() {
			// This is a shallow copy. The clone shares the same settings, local data and
			// association objects, so a status change or Dispose on either instance affects both.
			// It also keeps the same PropertyChanged subscribers.
			return (hCanister)this.MemberwiseClone ();
		}

		#region INotifyPropertyChanged impl

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string pPropertyName) {
			if (PropertyChanged != null) {
				PropertyChanged (this, new PropertyChangedEventArgs (pPropertyName));
			}
		}

		#endregion
	}
}
