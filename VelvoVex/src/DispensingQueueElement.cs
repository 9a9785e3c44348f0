/*
 * Holds the dispensing queue's element type and the event-argument classes used by the queue's
 * events. An element wraps one formula-args object, and its ID and sent flag live on that object.
 * It also carries the final report and an optional list of partial results. Clone builds an
 * independent copy by cloning the args, the report and each partial result. The event-argument
 * classes carry the affected element, and some carry a Handled flag that lets a handler cancel
 * adding or sending.
 */
using System;
using System.Collections.Generic;

namespace VelvoVex
{
	[Serializable]
	public class DispensingQueueElement:ICloneable
	{
		/// <summary>
		/// Stays null until a report is assigned; Clone copies it only when set.
		/// </summary>
		private ControlAndDispenseFormulaResult _CDReport;
		/// <summary>
		/// May be null; Clone keeps null as null rather than turning it into an empty list.
		/// </summary>
		private List<ControlAndDispenseFormulaResult> _DispenserPartialResult;

		/// <summary>
		/// Initialised here so that IsSent and ID work on an element made with the parameterless
		/// constructor.
		/// </summary>
		private ControlAndDispenseFormulaArgs _CDFormula= new ControlAndDispenseFormulaArgs();

		public DispensingQueueElement()
		{
			
		}

		public DispensingQueueElement(ControlAndDispenseFormulaArgs pCDFormula)
		{
			// Stored by reference, not copied.
			_CDFormula= pCDFormula;
		}

		/// <summary>
		/// Both properties forward to the wrapped args, so changing them here changes that args
		/// object for every holder of it.
		/// </summary>
		public bool IsSent { get { return _CDFormula.IsSent; } set { _CDFormula.IsSent = value; } }
		public int ID { get { return _CDFormula.ID; } set { _CDFormula.ID = value; } }

		public ControlAndDispenseFormulaArgs CDFormula
		{
			get { return _CDFormula; }
			set { _CDFormula = value; }
		}
		public ControlAndDispenseFormulaResult CDReport
		{
			get { return _CDReport; }
			set { _CDReport = value; }
		}

		public List<ControlAndDispenseFormulaResult> DispenserPartialResult { get { return _DispenserPartialResult; } set { _DispenserPartialResult = value; } }

		#region ICloneable Members

		public object Clone()
		{
			try
			{
				DispensingQueueElement retVal = new DispensingQueueElement();
				// The args are cloned rather than shared, so changing the clone's ID or IsSent
				// does not affect this element.
				retVal.CDFormula=(ControlAndDispenseFormulaArgs)_CDFormula.Clone();

				if(this._CDReport != null)
				retVal.CDReport= (ControlAndDispenseFormulaResult)this._CDReport.Clone();

				if(this._DispenserPartialResult== null)
					retVal._DispenserPartialResult = null;
				else
				{
					// A new list is filled with a clone of every partial result, so the copy
					// shares neither the list nor its entries.
					retVal._DispenserPartialResult = new List<ControlAndDispenseFormulaResult>();
					for (int i = 0; i < this._DispenserPartialResult.Count; i++)
						retVal._DispenserPartialResult.Add((ControlAndDispenseFormulaResult)this._DispenserPartialResult[i].Clone());
				}

				return retVal;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion
	}
	[Serializable]
	public class DispensingQueueElementGenericChangedEventArgs : EventArgs
	{
		private DispensingQueueElement _QueueElement;
		/// <summary>
		/// Defaults to -1, which is also what Dequeue passes because the removed element has no
		/// position left.
		/// </summary>
		private int _QueueElementIndex=-1;
		private E_DispensingQueueElementChangedTypes _ChangedType;

		public DispensingQueueElementGenericChangedEventArgs()
		{
			
		}
		public DispensingQueueElementGenericChangedEventArgs(E_DispensingQueueElementChangedTypes pChangedType,DispensingQueueElement pQueueElement,int pQueueElementIndex)
		{
			_QueueElement = pQueueElement;
			_QueueElementIndex = pQueueElementIndex;
			_ChangedType = pChangedType;
		}

		public DispensingQueueElement QueueElement
		{
			get
			{
				return _QueueElement;
			}
			set
			{
				_QueueElement = value;
			}
		}

		public int QueueElementIndex
		{
			get
			{
				return _QueueElementIndex;
			}
			set
			{
				_QueueElementIndex = value;
			}
		}
		
		public E_DispensingQueueElementChangedTypes ChangedType
		{
			get
			{
				return _ChangedType;
			}
			set
			{
				_ChangedType = value;
			}

		}

	}
	[Serializable]
	public class DispensingQueueElementAddingEventArgs: EventArgs
	{
		private DispensingQueueElement _QueueElement;
		/// <summary>
		/// When a handler sets this to true, Enqueue does not add the element.
		/// </summary>
		private bool _Handled;

		public DispensingQueueElementAddingEventArgs()
		{
		}
		public DispensingQueueElementAddingEventArgs(DispensingQueueElement pQueueElement)
		{
			_QueueElement = pQueueElement;
		}

		public DispensingQueueElement QueueElement
		{
			get
			{
				return _QueueElement;
			}
			set
			{
				_QueueElement = value;
			}
		}

		public bool Handled
		{
			get
			{
				return _Handled;
			}
			set
			{
				_Handled = value;
			}
		}

	}

	[Serializable]
	public class DispensingQueueElementExcludedEventArgs : EventArgs
	{
		private DispensingQueueElement _QueueElement;

		public DispensingQueueElementExcludedEventArgs()
		{
		}
		public DispensingQueueElementExcludedEventArgs(DispensingQueueElement pQueueElement)
		{
			_QueueElement = pQueueElement;
		}

		public DispensingQueueElement QueueElement
		{
			get
			{
				return _QueueElement;
			}
			set
			{
				_QueueElement = value;
			}
		}
	}

	/// <summary>
	/// Inherits QueueElement and Handled from the adding-event arguments.
	/// </summary>
	[Serializable]
	public class DispensingQueueElementStartingEventArgs : DispensingQueueElementAddingEventArgs
	{

		public DispensingQueueElementStartingEventArgs()
		{
		}
		public DispensingQueueElementStartingEventArgs(DispensingQueueElement pQueueElement)
		{
			// Set through the property, since the base constructor that runs here is the
			// parameterless one.
			this.QueueElement =pQueueElement;
		}

		
	}

	[Serializable]
	public class DispensingQueueElementTerminatedEventArgs: DispensingQueueElementStartingEventArgs
	{
		ControlAndDispenseFormulaResult _Result;

		public DispensingQueueElementTerminatedEventArgs()
		{
		}
		public DispensingQueueElementTerminatedEventArgs(DispensingQueueElement pQueueElement)
		{
			this.QueueElement = pQueueElement;
			// Captures the element's report at construction; assigning a new report to the element
			// later does not change Result.
			this._Result = pQueueElement.CDReport;
		}

		public ControlAndDispenseFormulaResult Result
		{
			get { return _Result; }
			set { _Result = value; }
		}
	}

	[Serializable]
	public class DispensingQueueElementSendingEventArgs : EventArgs
	{
		private DispensingQueueElement _QueueElement;
		/// <summary>
		/// When a handler sets this to true, NextElementToSent returns null; otherwise it returns
		/// QueueElement, which the handler may have replaced.
		/// </summary>
		private bool _Handled;

		public DispensingQueueElementSendingEventArgs()
		{
		}
		public DispensingQueueElementSendingEventArgs(DispensingQueueElement pQueueElement)
		{
			_QueueElement = pQueueElement;
		}

		public DispensingQueueElement QueueElement
		{
			get
			{
				return _QueueElement;
			}
			set
			{
				_QueueElement = value;
			}
		}

		public bool Handled
		{
			get
			{
				return _Handled;
			}
			set
			{
				_Handled = value;
			}
		}
	}
}
