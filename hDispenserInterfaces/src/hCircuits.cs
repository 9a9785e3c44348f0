/*
 * Keeps a dispenser's circuits as an observable list whose size is matched to a requested count by
 * adding new circuits at the end or removing them from the end, then loading every circuit.
 * Resizing can save the existing circuits first. The no-argument form takes the count from the
 * parent's features and does not save. Each added circuit is initialized with the parent and its
 * list position. Most methods log failures and return false or null, while construction, Add and
 * Dispose rethrow.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using velveVex;

namespace hDispenserInterfaces
{
	public class hCircuits: ObservableCollection<ICircuit>, ICircuits
	{
		#region Constructors
		protected ILog _Log;
		protected IDispenser _Parent;

		public hCircuits(IDispenser pParent)
		{
			Initialize(pParent);
		}

		private void Initialize(IDispenser pParent)
		{
			try
			{
				_Log = LogManager.GetLogger ("hCanisters");
				this._Parent = pParent;
				_Log.Debug ("New instance");
			}
			catch (Exception e)
			{
				_Log.Error ("Runtime error", e);
				throw;
			}
		}
		#endregion

		public IDispenser Parent
		{
			get { return _Parent; }
		}

		public bool InitCircuits()
		{
			return InitCircuits(false);
		}

		/// <summary>
		/// Returns false without resizing when there is no parent or the parent has no features.
		/// </summary>
		public virtual bool InitCircuits(bool pSave)
		{
			bool res = false;

			try
			{
				if (null != this._Parent && null != _Parent.Features)
				{
					res = InitCircuits (_Parent.Features.NOfCircuits, pSave);
				}
			}
			catch (Exception e)
			{
				_Log.Error ("Runtime error", e);
				res = false;
			}

			return res;
		}

		public bool InitCircuits(int pNumberOfCanisters)
		{
			return InitCircuits(pNumberOfCanisters, true);
		}

		/// <summary>
		/// For example, with 5 items and a request for 3, positions 4 and 3 are removed; with 2
		/// items and a request for 4, two new circuits are added at positions 2 and 3. The result
		/// is that of LoadAll.
		/// </summary>
		public bool InitCircuits(int pNumberOfCanisters, bool pSave)
		{
			bool res = false;

			try
			{
				if (pSave && this.Count > 0)
				{
					this.SaveAll();
				}

				if (this.Count < pNumberOfCanisters)
				{
					for (int i = this.Count; i < pNumberOfCanisters; i++)
						Add(GetNewInstance());
				}
				else
				{
					for (int i = this.Count - 1; i >= pNumberOfCanisters; i--)
						RemoveAt(i);
				}

				res = LoadAll();
			}
			catch (Exception e)
			{
				_Log.Error ("Runtime error", e);
				res = false;
			}

			return res;
		}

		public ObservableCollection<ICircuit> GetCircuitsByType(object pType)
		{
			return null;
		}

		public ICircuit GetCircuitByIndex(int pIndex)
		{
			ICircuit res = null;

			try
			{
				// The range check uses list position, but the lookup matches Settings.Index, so if
				// no index matches, First throws and null is returned.
				if (pIndex >= 0 && pIndex < Count)
				{
					res = this.First(item => item.Settings.Index.Equals(pIndex));
				}
			}
			catch (Exception e)
			{
				_Log.Error ("Runtime error", e);
				res = null;
			}

			return res;
		}

		#region IObjectManagement
		public virtual ICircuit GetNewInstance()
		{
			return new hCircuit(_Parent, Count);
		}

		public bool LoadAll()
		{
			bool res = true;

			try
			{
				// A failed load does not stop the loop, so every circuit is tried and the result
				// is false if any one fails.
				foreach (ICircuit c in this)
				if (!c.Load())
					res = false;
			}
			catch (Exception e)
			{
				_Log.Error ("Runtime error", e);
				res = false;
			}

			return res;
		}
		public bool SaveAll()
		{
			bool res = true;

			try
			{
				foreach (ICircuit c in this)
					if (!c.Save())
						res = false;
			}
			catch (Exception e)
			{
				_Log.Error ("Runtime error", e);
				res = false;
			}

			return res;
		}
		#endregion

		public new void Add(ICircuit pItem)
		{
			try
			{
				// A circuit already in the list is ignored without error.
				if (!this.Contains(pItem))
				{
					base.Add(pItem);
					this[this.IndexOf(pItem)].Initialize(this.Parent, this.IndexOf(pItem));
				}
			}
			catch (Exception e)
			{
				_Log.Error ("Runtime error", e);
				throw;
			}
		}
		#region IDisposable Membres

		public void Dispose()
		{
			try
			{
				// Items are disposed concurrently, so exceptions from items arrive wrapped in an
				// AggregateException.
				System.Threading.Tasks.Parallel.ForEach(this, (myItem) => { myItem.Dispose(); });
			}
			catch (Exception e)
			{
				_Log.Error("Runtime error", e);
				throw;
			}
		}

		#endregion
	}
}
