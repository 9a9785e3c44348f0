/*
 * Keeps the settings of three scales, for dispenses, calibration and test dispenses, as one
 * storable item saved under a fixed file name. Each scale has an index, code, port name and
 * enabled flag, plus a ScaleParameters object that the constructor registers with the base class
 * as a child. ToXElement logs the settings when SaveNeeded and writes them out, nesting each
 * parameter set under an element named for its role. FromXElement reads the same names back, using
 * defaults or keeping old values for missing entries, and reports success only when all three
 * parameter sets load.
 */
using System;
using System.Xml.Linq;

using hStorageManagementPCL;


namespace hPCPEthDispenserRev01PosIntegrator
{
	/// <summary>
	/// Manager of scales as storable data.
	/// </summary>
	public class ScalesManager : hStorableBaseItem<ScaleParameters>
	{
		#region Construction
		/// <summary>
		/// The parameter objects are created and added as children before any load, so FromXElement
		/// has objects to fill. Only the path differs between instances; the name is always
		/// "ScalesSettings" plus the base extension.
		/// </summary>
		public ScalesManager(string pFilePath)
		{
			FilePath = pFilePath;
			FileName = "ScalesSettings" + _FileExtension;

			_DispenseScaleParameters = new ScaleParameters();
			_CalibrationScaleParameters = new ScaleParameters();
			_DispensesTestScaleParameters = new ScaleParameters();

			AddChild(_DispenseScaleParameters);
			AddChild(_CalibrationScaleParameters);
			AddChild(_DispensesTestScaleParameters);
		}
		#endregion Construction

		#region Fields
		// calibration scale
		private int _CalibrationScaleIndex = -1;
		private string _CalibrationScaleCode = "";
		private string _CalibrationScalePortName = "";
		private bool _CalibrationScaleEnabled = false;
		ScaleParameters _CalibrationScaleParameters;

		// dispenses scale
		private int _DispensesScaleIndex = -1;
		private string _DispensesScaleCode = "";
		private string _DispensesScalePortName = "";
		private bool _DispensesScaleEnabled = false;
		ScaleParameters _DispenseScaleParameters;

		// test dispenses scale
		private int _DispensesTestScaleIndex = -1;
		private string _DispensesTestScaleCode = "";
		private string _DispensesTestScalePortName = "";
		/// <summary>
		/// Starts true, unlike the other two enabled flags, yet FromXElement assigns false when its
		/// element is missing, so loading a file without it leaves the test scale disabled.
		/// </summary>
		private bool _DispensesTestScaleEnabled = true;
		/// <summary>
		/// Neither written by ToXElement nor read by FromXElement, so its value is kept only in
		/// memory.
		/// </summary>
		private bool _SuggestDispensesTestScaleDataEnabled = false;
		ScaleParameters _DispensesTestScaleParameters;

		#endregion Fields

		#region Properties
		/// <summary>
		/// -1 is both the field's initial value and the value FromXElement assigns when the element
		/// is missing, so a fresh instance and an incomplete file give the same index.
		/// </summary>
		public int CalibrationScaleIndex
		{
			get { return _CalibrationScaleIndex; }
			set
			{
				// The equality check means assigning the current value raises no change
				// notification; every setter in this class follows the same pattern.
				if (value != _CalibrationScaleIndex)
				{
					_CalibrationScaleIndex = value;
					OnPropertyChanged("CalibrationScaleIndex");
				}
			}
		}

		public string CalibrationScaleCode
		{
			get { return _CalibrationScaleCode; }

			set
			{
				if (value != _CalibrationScaleCode)
				{
					_CalibrationScaleCode = value;
					OnPropertyChanged("CalibrationScaleCode");
				}
			}
		}

		public string CalibrationScalePortName
		{
			get { return _CalibrationScalePortName; }
			set
			{
				if (value != _CalibrationScalePortName)
				{
					_CalibrationScalePortName = value;
					OnPropertyChanged("CalibrationScalePortName");
				}
			}
		}

		public bool CalibrationScaleEnabled
		{
			get { return _CalibrationScaleEnabled; }
			set 
			{
				if (value != _CalibrationScaleEnabled)
				{
					_CalibrationScaleEnabled = value;
					OnPropertyChanged("CalibrationScaleEnabled");
				}
			}
		}

		public ScaleParameters CalibrationScaleParameters
		{
			get { return _CalibrationScaleParameters; }
		}

		public int DispensesScaleIndex
		{
			get { return _DispensesScaleIndex; }
			set 
			{
				if (value != _DispensesScaleIndex)
				{
					_DispensesScaleIndex = value;
					OnPropertyChanged("DispensesScaleIndex");
				}
			}
		}

		public string DispensesScaleCode
		{
			get { return _DispensesScaleCode; }

			set
			{
				if (value != _DispensesScaleCode)
				{
					_DispensesScaleCode = value;
					OnPropertyChanged("DispensesScaleCode");
				}
			}
		}

		public string DispensesScalePortName
		{
			get { return _DispensesScalePortName; }
			set
			{
				if (value != _DispensesScalePortName)
				{
					_DispensesScalePortName = value;
					OnPropertyChanged("DispensesScalePortName");
				}
			}
		}

		public bool DispensesScaleEnabled
		{
			get { return _DispensesScaleEnabled; }
			set
			{
				if (value != _DispensesScaleEnabled)
				{
					_DispensesScaleEnabled = value;
					OnPropertyChanged("DispensesScaleEnabled");
				}
			}
		}

		public ScaleParameters DispenseScaleParameters
		{
			get { return _DispenseScaleParameters; }
		}

		public int DispensesTestScaleIndex
		{
			get { return _DispensesTestScaleIndex; }
			set
			{
				if (value != _DispensesTestScaleIndex)
				{
					_DispensesTestScaleIndex = value;
					OnPropertyChanged("DispensesTestScaleIndex");
				}
			}
		}

		public string DispensesTestScaleCode
		{
			get { return _DispensesTestScaleCode; }

			set
			{
				if (value != _DispensesTestScaleCode)
				{
					_DispensesTestScaleCode = value;
					OnPropertyChanged("DispensesTestScaleCode");
				}
			}
		}

		public string DispensesTestScalePortName
		{
			get { return _DispensesTestScalePortName; }
			set
			{
				if (value != _DispensesTestScalePortName)
				{
					_DispensesTestScalePortName = value;
					OnPropertyChanged("DispensesTestScalePortName");
				}
			}
		}

		public bool DispensesTestScaleEnabled
		{
			get { return _DispensesTestScaleEnabled; }
			set
			{
				if (value != _DispensesTestScaleEnabled)
				{
					_DispensesTestScaleEnabled = value;
					OnPropertyChanged("DispensesTestScaleEnabled");
				}
			}
		}

		/// <summary>
		/// Settable, unlike the other two parameter sets, which are fixed at construction.
		/// </summary>
		public ScaleParameters DispensesTestScaleParameters
		{
			get { return _DispensesTestScaleParameters; }
			set
			{
				if (value != _DispensesTestScaleParameters)
				{
					_DispensesTestScaleParameters = value;
					OnPropertyChanged("DispensesTestScaleParameters");
				}
			}
		}

		public bool SuggestDispensesTestScaleDataEnabled
		{
			get { return _SuggestDispensesTestScaleDataEnabled; }
			set
			{
				if (value != _SuggestDispensesTestScaleDataEnabled)
				{
					_SuggestDispensesTestScaleDataEnabled = value;
					OnPropertyChanged("SuggestDispensesTestScaleDataEnabled");
				}
			}
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// Create XML element that represents this instance.
		/// </summary>
		/// <returns>Created XML element.</returns>
		public override XElement ToXElement()
		{
			XElement Element = null;

			try
			{
				// Logging depends on SaveNeeded, but the element below is built whether or not
				// anything changed.
				if (SaveNeeded)
				{
					_Log.Info(string.Format("Saving dispenses scale settings: Enabled={0},Code={1},COMPort={2}",
						DispensesScaleEnabled, DispensesScaleCode, DispensesScalePortName));

					// Each parameter set is logged only when that set reports its own SaveNeeded,
					// so a change to the plain settings alone logs the three header lines without
					// any parameters.
					if (DispenseScaleParameters.SaveNeeded)
					{
						ScaleParameters SP = DispenseScaleParameters;

						_Log.Info(string.Format("Saving dispenses scale parameters: ScaleDigits={0},AutodetectScaleDigits={1}," +
							"BaudRate={2},DataBits={3},Handshake={4},Parity={5},StopBits={6}," +
							"SteadyInformationFromScaleMinCounter={7},SteadyMinCount={8}," +
							"SteadyMinTimeMSec={9},SteadyToleranceG={10},TareToleranceG={11}",
							   SP.ScaleDigits, SP.AutodetectScaleDigits,
							   SP.BaudRate, SP.DataBits, SP.Handshake, SP.Parity, SP.StopBits,
							   SP.SteadyInformationFromScaleMinCounter, SP.SteadyMinCount,
							   SP.SteadyMinTimeMSec, SP.SteadyToleranceG, SP.TareToleranceG));
					}

					_Log.Info(string.Format("Saving calibration scale settings: Enabled={0},Code={1},COMPort={2}",
						CalibrationScaleEnabled, CalibrationScaleCode, CalibrationScalePortName));

					if (CalibrationScaleParameters.SaveNeeded)
					{
						ScaleParameters SP = CalibrationScaleParameters;

						_Log.Info(string.Format("Saving calibration scale parameters: ScaleDigits={0},AutodetectScaleDigits={1}," +
							"BaudRate={2},DataBits={3},Handshake={4},Parity={5},StopBits={6}," +
							"SteadyInformationFromScaleMinCounter={7},SteadyMinCount={8}," +
							"SteadyMinTimeMSec={9},SteadyToleranceG={10},TareToleranceG={11}",
							   SP.ScaleDigits, SP.AutodetectScaleDigits,
							   SP.BaudRate, SP.DataBits, SP.Handshake, SP.Parity, SP.StopBits,
							   SP.SteadyInformationFromScaleMinCounter, SP.SteadyMinCount,
							   SP.SteadyMinTimeMSec, SP.SteadyToleranceG, SP.TareToleranceG));
					}

					_Log.Info(string.Format("Saving dispenses test scale settings: Enabled={0},Code={1},COMPort={2}",
						DispensesTestScaleEnabled, DispensesTestScaleCode, DispensesTestScalePortName));

					if (DispensesTestScaleParameters.SaveNeeded)
					{
						ScaleParameters SP = DispensesTestScaleParameters;

						_Log.Info(string.Format("Saving dispenses test scale parameters: ScaleDigits={0},AutodetectScaleDigits={1}," +
							"BaudRate={2},DataBits={3},Handshake={4},Parity={5},StopBits={6}," +
							"SteadyInformationFromScaleMinCounter={7},SteadyMinCount={8}," +
							"SteadyMinTimeMSec={9},SteadyToleranceG={10},TareToleranceG={11}",
							   SP.ScaleDigits, SP.AutodetectScaleDigits,
							   SP.BaudRate, SP.DataBits, SP.Handshake, SP.Parity, SP.StopBits,
							   SP.SteadyInformationFromScaleMinCounter, SP.SteadyMinCount,
							   SP.SteadyMinTimeMSec, SP.SteadyToleranceG, SP.TareToleranceG));
					}
				}

				// The names written here are the ones FromXElement looks up. Each parameter set's
				// own element is wrapped in an extra element named after its role, so
				// DispenseScaleParameters contains the child's element.
				// SuggestDispensesTestScaleDataEnabled is not included.
				Element = new XElement(ClassName,
						 new XElement("CalibrationScaleIndex", CalibrationScaleIndex),
						 new XElement("CalibrationScaleCode", CalibrationScaleCode),
						 new XElement("CalibrationScalePortName", CalibrationScalePortName),
						 new XElement("CalibrationScaleEnabled", CalibrationScaleEnabled),
						 new XElement("DispensesScaleEnabled", DispensesScaleEnabled),
						 new XElement("DispensesScaleIndex", DispensesScaleIndex),
						 new XElement("DispensesScaleCode", DispensesScaleCode),
						 new XElement("DispensesScalePortName", DispensesScalePortName),
						 new XElement("DispensesTestScaleIndex", DispensesTestScaleIndex),
						 new XElement("DispensesTestScaleCode", DispensesTestScaleCode),
						 new XElement("DispensesTestScaleEnabled", DispensesTestScaleEnabled),
						 new XElement("DispensesTestScalePortName", DispensesTestScalePortName),
						 new XElement("DispenseScaleParameters", _DispenseScaleParameters.ToXElement()),
						 new XElement("CalibrationScaleParameters", _CalibrationScaleParameters.ToXElement()),
						 new XElement("DispensesTestScaleParameters", _DispensesTestScaleParameters.ToXElement()));
			}
			catch (Exception Exc)
			{
				// Any exception, including one from a child's ToXElement, is logged and makes the
				// result null, so callers must check for null.
				_Log.Error("Runtime error", Exc);
				Element = null;
			}

			return Element;
		}

		public override bool FromXElement(XElement pArgs)
		{
			bool Result = false;

			try
			{
				XElement Element = pArgs;

				// Accepts either this class's element itself or a parent that contains it; if
				// neither matches, Element is null, the first lookup below throws, and the outer
				// catch turns that into false.
				if (!pArgs.Name.LocalName.Equals(ClassName))
				{
					Element = pArgs.Element(ClassName);
				}

				// Lookups go by name, so the reading order need not match the write order. A
				// missing element resets the value to its default, but text the bool or int
				// conversion cannot parse throws FormatException; that ends the load with false
				// and leaves any fields already assigned changed.
				DispensesScaleEnabled = Element.Element("DispensesScaleEnabled") != null ? (bool)Element.Element("DispensesScaleEnabled") : false;
				DispensesScaleIndex = Element.Element("DispensesScaleIndex") != null ? (int)Element.Element("DispensesScaleIndex") : -1;
				// The swallowed exception covers a missing element, in which case the previous
				// value is kept rather than reset, unlike the enabled flag and index above.
				try { DispensesScalePortName = Element.Element("DispensesScalePortName").Value; } catch { }
				try { DispensesScaleCode = Element.Element("DispensesScaleCode").Value; } catch { }


				CalibrationScaleEnabled = Element.Element("CalibrationScaleEnabled") != null ? (bool)Element.Element("CalibrationScaleEnabled") : false;
				CalibrationScaleIndex = Element.Element("CalibrationScaleIndex") != null ? (int)Element.Element("CalibrationScaleIndex") : -1;
				try { CalibrationScalePortName = Element.Element("CalibrationScalePortName").Value; } catch { }
				try { CalibrationScaleCode = Element.Element("CalibrationScaleCode").Value; } catch { }


				DispensesTestScaleEnabled = Element.Element("DispensesTestScaleEnabled") != null ? (bool)Element.Element("DispensesTestScaleEnabled") : false;
				DispensesTestScaleIndex = Element.Element("DispensesTestScaleIndex") != null ? (int)Element.Element("DispensesTestScaleIndex") : -1;
				// Port name and code share one try, so a missing port name element also skips
				// reading the code even when the code is present.
				try
				{
					DispensesTestScalePortName = Element.Element("DispensesTestScalePortName").Value;
					DispensesTestScaleCode = Element.Element("DispensesTestScaleCode").Value;
				}
				catch { }

				// Each set receives its role-named wrapper element. The & operator does not
				// short-circuit, so all three sets are loaded even after one returns false, and
				// the result is true only if all three succeed.
				Result = DispenseScaleParameters.FromXElement(Element.Element("DispenseScaleParameters"));
				Result &= CalibrationScaleParameters.FromXElement(Element.Element("CalibrationScaleParameters"));
				Result &= DispensesTestScaleParameters.FromXElement(Element.Element("DispensesTestScaleParameters"));
			}
			catch (Exception Exc)
			{
				_Log.Error("Runtime error", Exc);
				Result = false;
			}

			return Result;
		}
		#endregion Methods
	}
}
