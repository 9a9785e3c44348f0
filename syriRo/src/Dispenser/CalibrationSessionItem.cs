/*
 * Holds one logged calibration-session step: when it ran, which circuit and element were involved,
 * what operation was performed and optional details. Each setter raises a property-change
 * notification only when the value actually differs. FromXElement and ToXElement read and write
 * the same child elements, so an item round-trips through XML. ToString turns the fields into a
 * localized one-line description that begins with the timestamp.
 */
using System;
using System.Xml.Linq;

using velveVex;

using hStorageManagementPCL;

using hSharedStringsPCL.Properties;
using syriRo.Protocol;


namespace syriRo.Dispenser
	{
	public class CalibrationSessionItem : hSynchronizableBaseItem
		{
		int _InvolvedCircuitIndex;
		/// <summary>
		/// Starts at DateTime.MinValue so the constructor's assignment of the current time counts
		/// as a change and raises its notification.
		/// </summary>
		DateTime _ExecutionDateTime = DateTime.MinValue;
		E_CalibrationSessionInvolvedElement _InvolvedElement;
		string _InvolvedElementSpecificName = "";
		string _Details = "";
		E_CalibrationSessionExecutedOperation _Operation;

		public CalibrationSessionItem()
			: base()
			{
			ExecutionDateTime = System.DateTime.Now;
			}

		public DateTime ExecutionDateTime
			{
			get
				{
				return _ExecutionDateTime;
				}

			// The setter is private, so only the constructor and FromXElement set it, and a loaded
			// item keeps its stored time.
			private set
				{
				if(value != _ExecutionDateTime)
					{
					_ExecutionDateTime = value;
					OnPropertyChanged("ExecutionDateTime");
					}
				}
			}

		public int InvolvedCircuitIndex
			{
			get
				{
				return _InvolvedCircuitIndex;
				}

			set
				{
				if(value != _InvolvedCircuitIndex)
					{
					_InvolvedCircuitIndex = value;
					OnPropertyChanged("InvolvedCircuitIndex");
					}
				}
			}

		public E_CalibrationSessionInvolvedElement InvolvedElement
			{
			get
				{
				return _InvolvedElement;
				}

			set
				{
				if(value != _InvolvedElement)
					{
					_InvolvedElement = value;
					OnPropertyChanged("InvolvedElement");
					}
				}
			}

		public string InvolvedElementSpecificName
			{
			get
				{
				return _InvolvedElementSpecificName;
				}

			set
				{
				if(value != _InvolvedElementSpecificName)
					{
					_InvolvedElementSpecificName = value;
					OnPropertyChanged("InvolvedElementSpecificName");
					}
				}
			}

		public string Details
			{
			get
				{
				return _Details;
				}

			set
				{
				if(value != _Details)
					{
					_Details = value;
					OnPropertyChanged("Details");
					}
				}
			}

		public E_CalibrationSessionExecutedOperation Operation
			{
			get
				{
				return _Operation;
				}

			set
				{
				if(value != _Operation)
					{
					_Operation = value;
					OnPropertyChanged("Operation");
					}
				}
			}

		/// <summary>
		/// Accepts either the item's own element or a parent that contains it. A null argument
		/// returns true and changes nothing. A missing required element makes its explicit cast or
		/// .Value throw, which is logged and returns false, and properties assigned before the
		/// failure keep their new values.
		/// </summary>
		public bool FromXElement(XElement pArgs)
			{
			bool lReturn = false;

			try
				{
				if (pArgs != null)
					{
					XElement lArgs = pArgs;
					if (!pArgs.Name.LocalName.Equals(ClassName))
						lArgs = pArgs.Element(ClassName);

					ExecutionDateTime = (DateTime)lArgs.Element("ExecutionDateTime");
					InvolvedCircuitIndex = (int)lArgs.Element("InvolvedCircuitIndex");
					// Enums are read by name, which matches how ToXElement writes them, and an
					// unknown name makes Enum.Parse throw.
					InvolvedElement = (E_CalibrationSessionInvolvedElement)Enum.Parse(typeof(E_CalibrationSessionInvolvedElement), lArgs.Element("InvolvedElement").Value);
					InvolvedElementSpecificName = lArgs.Element("InvolvedElementSpecificName").Value;
					Operation = (E_CalibrationSessionExecutedOperation)Enum.Parse(typeof(E_CalibrationSessionExecutedOperation), lArgs.Element("Operation").Value);
					// Details is optional: when it is absent the exception is swallowed, the
					// previous Details is kept and the load still succeeds.
					try
						{
						Details = lArgs.Element("Details").Value;
						}
					catch
						{
						}
					}

				lReturn = true;
				}
			catch (Exception e)
				{
				lReturn = false;
				_Log.Error("Runtime error", e);
				}

			return lReturn;
			}

		public XElement ToXElement()
			{
			XElement lReturn = null;

			try
				{
				lReturn = new XElement(ClassName,
				new XElement("ExecutionDateTime", ExecutionDateTime),
				new XElement("InvolvedCircuitIndex", InvolvedCircuitIndex),
				new XElement("InvolvedElement", InvolvedElement),
				new XElement("InvolvedElementSpecificName", InvolvedElementSpecificName),
				new XElement("Operation", Operation),
				new XElement("Details", Details)
				);
				}
			catch (Exception e)
				{
				_Log.Error("Runtime error", e);
				lReturn = null;
				}

			return lReturn;
			}

		public override string ToString()
			{
			string lReturn = "";

			try
				{
				lReturn = InvolvedElementSpecificName;
				// An empty specific name is replaced by the localized label of the involved
				// element, and other element values leave the text empty.
				if (string.IsNullOrEmpty(lReturn))				
					switch (InvolvedElement)
						{
						case E_CalibrationSessionInvolvedElement.DispenseTest:
							{
							lReturn = Resources.Test;
							break;
							}
						case E_CalibrationSessionInvolvedElement.DropCalibration:
							{
							lReturn = Resources.DropCalibration;
							break;
							}
						case E_CalibrationSessionInvolvedElement.VolumetricCalibration:
							{
							lReturn = Resources.VolumetricCalibration;
							break;
							}
						case E_CalibrationSessionInvolvedElement.GravimetricCalibration:
							{
							lReturn = Resources.GravimetricCalibration;
							break;
							}
						}

				// For example, no specific name with DropCalibration and DataModified gives the
				// time, a space, Resources.DropCalibration, then " - " and the lowercased
				// Resources.DataModified. ConfirmCircuitStatus discards the label, and unlisted
				// operations add nothing.
				switch (Operation)
					{
					case E_CalibrationSessionExecutedOperation.DataModified:
						lReturn += " - " + Resources.DataModified.ToLower();
						break;
					case E_CalibrationSessionExecutedOperation.ConfirmCircuitStatus:
						lReturn = Resources.CircuitCalibrationTaggedAsCompletedByUser;
						break;
					case E_CalibrationSessionExecutedOperation.VolumetricTest:
						lReturn += string.Format(" {0}", Resources.Volumetric.ToLower());
						if (!string.IsNullOrEmpty(Details)) lReturn += string.Format(" ({0})", Details);
						break;
					case E_CalibrationSessionExecutedOperation.GravimetricTest:
						lReturn += string.Format(" {0}", Resources.Gravimetric.ToLower());
						if (!string.IsNullOrEmpty(Details)) lReturn += string.Format(" ({0})", Details);
						break;
					}

				// The timestamp is prepended last, so it also precedes the ConfirmCircuitStatus
				// message, and it is formatted with the current culture.
				lReturn = lReturn.Insert(0, ExecutionDateTime.ToString() + " ");
				}
			catch (Exception e)
				{
				_Log.Error("Runtime error", e);
				lReturn = base.ToString();
				}

			return lReturn;
			}
		}
	}
