using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using hStorageManagementPCL;

namespace syriRo.Dispenser
{
	/// <summary>
	/// Class TELREVEXConnectionSettings.
	/// </summary>
	public class TELREVEXConnectionSettings : hStorableBaseItem
	{

		/// <summary>
		/// The _ parent
		/// </summary>
		private SAETPCPRev1Dispenser _Parent;
		/// <summary>
		/// Gets or sets the parent.
		/// </summary>
		/// <value>The parent.</value>
		public SAETPCPRev1Dispenser Parent
		{
			get { return _Parent; }
			set
			{
				if (_Parent != value)
				{
					_Parent = value;
					OnPropertyChanged("Parent");
				}
			}
		}

		/// <summary>
		/// The _ is demo mode
		/// </summary>
		private bool _IsDemoMode = false;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is demo mode.
		/// </summary>
		/// <value><c>true</c> if this instance is demo mode; otherwise, <c>false</c>.</value>
		public bool IsDemoMode
		{
			get { return _IsDemoMode; }
			set
			{
				if (_IsDemoMode != value)
				{
					_IsDemoMode = value;
					OnPropertyChanged("IsDemoMode");
				}
			}
		}

		/// <summary>
		/// The board settings
		/// </summary>
		private ObservableCollection<TELREVEXBoardConnectionSettings> _BoardSettings = new ObservableCollection<TELREVEXBoardConnectionSettings>();
		/// <summary>
		/// Gets or sets the board settings.
		/// </summary>
		/// <value>The board settings.</value>
		public ObservableCollection<TELREVEXBoardConnectionSettings> BoardSettings
		{
			get { return _BoardSettings; }
			set
			{
				if (_BoardSettings != value)
				{
					_BoardSettings = value;
					OnPropertyChanged("BoardSettings");
				}
			}
		}

		/// <summary>
		/// The _ available ports
		/// </summary>
		private ObservableCollection<string> _AvailablePorts = new ObservableCollection<string>();
		/// <summary>
		/// Gets or sets the available ports.
		/// </summary>
		/// <value>The available ports.</value>
		public ObservableCollection<string> AvailablePorts
		{
			get { return _AvailablePorts; }
			set
			{
				if (value != _AvailablePorts)
				{
					_AvailablePorts = value;
					OnPropertyChanged("AvailablePorts");
				}
			}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="TELREVEXConnectionSettings"/> class.
		/// </summary>
		public TELREVEXConnectionSettings()
		{
			{
				FileName = "ConnectionSettings.xml";
				_BoardSettings.Add(new TELREVEXBoardConnectionSettings { Parent = this });
				// The constructor always seeds exactly one board entry, registered as a child, so
				// a fresh instance serializes one board even before any file is loaded.
				AddChild(_BoardSettings[0]);
			}
		}

		/// (@inheritdoc)
		/// <summary>
		/// To the X element.
		/// </summary>
		/// <returns>XElement.</returns>
		public override XElement ToXElement()
		{
			XElement xe = null;
			try
			{
				// AvailablePorts and Parent are not written; only the demo flag and the board list
				// are persisted.
				xe = new XElement(ClassName,
									new XElement("IsDemoMode", _IsDemoMode),
									new XElement("BoardSettingsItems",
											from myBS in _BoardSettings
											select myBS.ToXElement()));
			}
			catch (Exception ex)
			{
				// Any failure while building yields null rather than a partial element, so callers
				// must check for null.
				_Log.Error("Runtime error", ex);
				xe = null;
			}
			return xe;
		}

		/// (@inheritdoc)
		/// <summary>
		/// From the X element.
		/// </summary>
		/// <param name="pArgs">The p arguments.</param>
		/// <returns>Boolean.</returns>
		public override bool FromXElement(XElement pArgs)
		{
			bool toReturn = false;
			try
			{
				XElement leXeClasse = pArgs;
				// Accepts either this class's own element or a container holding it as a direct
				// child; if neither matches, leXeClasse is null and the catch returns false.
				if (!pArgs.Name.LocalName.Equals(ClassName))
				{
					leXeClasse = pArgs.Element(ClassName);
				}

				// The explicit bool cast throws when IsDemoMode is missing or not a valid boolean;
				// the catch below then returns false and leaves BoardSettings as it was.
				IsDemoMode = (bool)leXeClasse.Element("IsDemoMode");


				IEnumerable<TELREVEXBoardConnectionSettings> listOfBoardSettingsRead =
									from myBS in leXeClasse.Element("BoardSettingsItems").Elements()
									select new TELREVEXBoardConnectionSettings() { Parent = this, Status = E_SynchronizableItemStatus.Syncronized, ParentXElement = myBS };
				// The query runs here, once, so each board is built a single time; assigning a new
				// collection raises BoardSettings change notification.
				BoardSettings = new ObservableCollection<TELREVEXBoardConnectionSettings>(listOfBoardSettingsRead);
				// Children are reset before re-adding so boards from the constructor or an earlier
				// load are not kept alongside the loaded ones.
				ResetChilds();
				foreach (TELREVEXBoardConnectionSettings xBS in BoardSettings)
				{
					AddChild(xBS);
				}

				toReturn = true;
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				toReturn = false;
			}
			return toReturn;
		}
	}
}
