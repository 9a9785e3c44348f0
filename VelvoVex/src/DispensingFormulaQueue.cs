/*
 * Keeps dispensing formulas in a first-in, first-out list. Enqueue appends, Dequeue takes from
 * index 0, and CurrentQueueElement reads index 0. Before an element is queued, Enqueue can give it
 * a fresh ID and clears its sent flag. It then raises ElementAdding, which handlers can cancel.
 * NextElementToSent looks for the first element not yet sent and raises ElementSending, whose
 * handlers may swap the element or suppress it. Additions, removals and reported modifications go
 * through OnElementGenericChanged. That method raises ElementGenericChanged and then the event for
 * that specific kind of change.
 */
using System;
using System.Collections.Generic;

namespace VelvoVex
{
	[Serializable]
	public class DispensingFormulaQueue:List<DispensingQueueElement>
	{
		/// <summary>
		/// Exposed through IsBusy for callers; no code in this class reads or sets it.
		/// </summary>
		private bool _IsBusy;
		/// <summary>
		/// Highest ID handed out so far, kept across dequeues so IDs are not reused: if an element
		/// with ID 8 was dequeued and the queue is now empty, the next auto-assigned ID is still 9.
		/// </summary>
		private int _CurrentFormulaID;
		/// <summary>
		/// Taken only by the hiding
		/// Add/Insert/AddRange/InsertRange/Remove/RemoveAt/Clear/RemoveRange members below; Enqueue
		/// and Dequeue call the base list directly and do not take it.
		/// </summary>
		private Object _LockObj= new Object();
		private bool _AutoSetFormulaID = true;

		public DispensingFormulaQueue()
		{
			// Called from the base constructor, so an override runs before the body of a derived
			// class's constructor.
			OnInitialize();
		}

		protected virtual void OnInitialize()
		{
			
		}
		/// <summary>
		/// When false, Enqueue leaves both the element ID and the formula's own ID exactly as
		/// supplied.
		/// </summary>
		public bool AutoSetFormulaID { get { return _AutoSetFormulaID; } set { _AutoSetFormulaID = value; } }

		public bool IsBusy { get { return _IsBusy; } set { _IsBusy = value; } }

		public DispensingQueueElement CurrentQueueElement
		{
			get
			{
				try
				{
					DispensingQueueElement retVal = null;
					// An empty queue yields null rather than an index exception.
					if (Count > 0)
						retVal = this[0];
					return retVal;
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		public DispensingQueueElement NextElementToSent
		{
			get
			{
				try
				{
					DispensingQueueElement retVal=null;
					// With an empty queue the method returns null without raising ElementSending.
					if (Count > 0)
					{
						// The loop condition stops at the first element whose IsSent is false, so
						// earlier unsent elements win.
						for (int i = 0; i < Count && retVal == null; i++)
						{
							if (!this[i].IsSent)
								retVal = this[i];
						}
						//PrimaEvento prima di restituire l'item
						DispensingQueueElementSendingEventArgs args = new DispensingQueueElementSendingEventArgs(retVal);
						// Raised even when every element is already sent (retVal null); a handler
						// may put another element in QueueElement, or set Handled to make this
						// property return null.
						OnElementSending(args);
						if (!args.Handled)
							retVal = args.QueueElement;
						else
							retVal = null;

					}
					return retVal;
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		public int TotalCans
		{
			get
			{
				try
				{
					int retVal = 0;
					for (int i = 0; i < Count; i++)
					{
						// Pails still to do per element, counting the current one: TotalPails 5
						// and CurrentPail 2 add 4.
						retVal +=this[i].CDFormula.TotalPails-this[i].CDFormula.CurrentPail + 1;
					}
					return retVal;
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		public void Enqueue(ControlAndDispenseFormulaArgs pNewFormula)
		{
			try
			{
				// The args object is wrapped without copying, so the element's ID and IsSent are
				// read and written on the caller's args instance.
				Enqueue(new DispensingQueueElement(pNewFormula));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public void Enqueue(DispensingQueueElement pNewElement)
		{
			try
			{
				
				if(_AutoSetFormulaID)
				{
					// An ID of 0 means no ID has been given yet; a non-zero ID is kept.
					if(pNewElement.ID ==0)
					{
						// New ID is one past the largest of the stored counter and all queued IDs:
						// queued IDs 3 and 7 with counter 5 give 8.
						for (int i = 0; i < Count; i++)
						{
							_CurrentFormulaID = Math.Max(_CurrentFormulaID,this[i].ID);
						}
						_CurrentFormulaID++;
						pNewElement.ID = _CurrentFormulaID;
					}
					// The formula's own ID is kept equal to the element ID, whether it was
					// assigned here or supplied.
					pNewElement.CDFormula.Formula.ID = pNewElement.ID;
				}
				// Cleared so NextElementToSent treats the element as not yet sent.
				pNewElement.IsSent =false;
				DispensingQueueElementAddingEventArgs args = new DispensingQueueElementAddingEventArgs(pNewElement);
				OnElementAdding(args);
				// A handler that sets Handled cancels the add, and no Added event is raised.
				if(!args.Handled)
				{
					base.Add(pNewElement);
					OnElementGenericChanged(new DispensingQueueElementGenericChangedEventArgs(E_DispensingQueueElementChangedTypes.Added,pNewElement,this.Count-1));
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public DispensingQueueElement Dequeue()
		{
			try
			{
				DispensingQueueElement retVal=null;
				// On an empty queue the indexer throws ArgumentOutOfRangeException, which is
				// rethrown; the Removed event carries index -1 because the element no longer has a
				// position.
				retVal = this[0];
				base.RemoveAt(0);
				OnElementGenericChanged(new DispensingQueueElementGenericChangedEventArgs(E_DispensingQueueElementChangedTypes.Removed,retVal,-1));
				return retVal;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void QueueWasModified(int pIndex)
		{
			try
			{
				// Meant to be called after an element at pIndex was changed in place; an
				// out-of-range index throws before any event is raised.
				DispensingQueueElementGenericChangedEventArgs args = new DispensingQueueElementGenericChangedEventArgs(E_DispensingQueueElementChangedTypes.Modified,this[pIndex],pIndex);
				OnElementGenericChanged(args);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public event DispensingQueueElementGenericChangedEventHendler ElementGenericChanged;
		public event DispensingQueueElementGenericChangedEventHendler ElementAdded;
		public event DispensingQueueElementGenericChangedEventHendler ElementRemoved;
		public event DispensingQueueElementGenericChangedEventHendler ElementModified;
		public event DispensingQueueElementAddingEventHendler ElementAdding;
		public event DispensingQueueElementExcludedEventHendler ElementExcluded;
		public event DispensingQueueElementSendingEventHendler ElementSending;
		

		/// <summary>
		/// The generic handler runs first, then exactly one of Added, Modified or Removed according
		/// to ChangedType.
		/// </summary>
		protected virtual void OnElementGenericChanged(DispensingQueueElementGenericChangedEventArgs e)
		{
			try
			{
				if (this.ElementGenericChanged != null)
					this.ElementGenericChanged(this, e);
				switch (e.ChangedType)
				{
					case E_DispensingQueueElementChangedTypes.Added:
						if (this.ElementAdded != null)
							this.ElementAdded(this, e);
						break;
					case E_DispensingQueueElementChangedTypes.Modified:
						if (this.ElementModified != null)
							this.ElementModified(this, e); ;
						break;
					case E_DispensingQueueElementChangedTypes.Removed:
						if (this.ElementRemoved != null)
							this.ElementRemoved(this, e); ;
						break;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		protected virtual void OnElementAdding(DispensingQueueElementAddingEventArgs e)
		{
			try
			{
				if (this.ElementAdding != null)
					this.ElementAdding(this, e);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		protected virtual void OnElementExcluded(DispensingQueueElementExcludedEventArgs e)
		{
			try
			{
				if (this.ElementExcluded != null)
					this.ElementExcluded(this, e);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		protected virtual void OnElementSending(DispensingQueueElementSendingEventArgs e)
		{
			try
			{
				if (this.ElementSending != null)
					this.ElementSending(this, e);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		//Faccio l'override di tutte le funzioni che possono aggiungere o togliere elementi per lock obj
		public virtual new void Add (DispensingQueueElement item)
		{
			// These members hide rather than override List methods, so calls made through a
			// List<DispensingQueueElement> reference reach List's own versions and skip the lock
			// and events.
			try
			{
				lock(_LockObj)
					base.Add(item);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void Insert(int index, DispensingQueueElement item)
		{
			try
			{
				lock(_LockObj)
					base.Insert(index,item);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void AddRange(IEnumerable<DispensingQueueElement> collection)
		{
			try
			{
				lock(_LockObj)
					base.AddRange(collection);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void InsertRange(int index, IEnumerable<DispensingQueueElement> collection)
		{
			try
			{
				lock(_LockObj)
					base.InsertRange(index,collection);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void Remove(DispensingQueueElement item)
		{
			try
			{
				lock(_LockObj)
				{
					// The index is read before removal, because afterwards the item no longer has
					// a position to report.
					int ind = base.IndexOf(item);
					base.Remove(item);
					OnElementGenericChanged(new DispensingQueueElementGenericChangedEventArgs(E_DispensingQueueElementChangedTypes.Removed,item,ind));
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void RemoveAt(int index)
		{
			try
			{
				lock (_LockObj)
				{
					DispensingQueueElement item = this[index];
					base.RemoveAt(index);
					OnElementGenericChanged(new DispensingQueueElementGenericChangedEventArgs(E_DispensingQueueElementChangedTypes.Removed,item,index));
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void Clear()
		{
			try
			{
				// Clear and RemoveRange raise no change events, unlike Remove and RemoveAt.
				lock(_LockObj)
					base.Clear();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void RemoveRange(int index,int count)
		{
			try
			{
				lock(_LockObj)
					base.RemoveRange(index,count);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public virtual int IndexOf(int pID)
		{
			int retVal = -1;
			try
			{
				// Returns the first position whose ID matches; no match, or any exception while
				// scanning, gives -1.
				for (int i = 0; i < Count && retVal < 0; i++)
					if (this[i].ID.Equals(pID))
						retVal = i;
			}
			catch
			{
				retVal = -1;
			}
			return retVal;
		}
	
	}


	


}
