/*
 * Keeps one purge-settings entry per dispenser circuit; circuit n sits at index n-1. Entries can
 * be loaded and saved together, and InitPurgeSettings resizes the list to a circuit count. The
 * purge methods turn circuits, colorant IDs, codes or descriptions into list indexes through the
 * parent dispenser's canisters. They join the matching entries' formulas into one volumetric purge
 * formula and pass it through the OnOptimizingPurgingFormula hook. The formula goes to the parent,
 * either through ControlAndDispenseFormula or straight to DispenseFormula, and the outcome becomes
 * true only for an Ok result. Most failures become false; the accessors and the Add and Insert
 * members rethrow instead.
 */
using System;
using hDispenserInterfaces;
using System.Collections.Generic;

namespace VelvoVex
{
	[Serializable]
	public class PurgeSettingsList:List<IPurgeSettings>,IPurgeSettingsList
	{
		/// <summary>
		/// Supplies the data path, canister associations and dispensing calls; members that use it
		/// without a null check throw, or return false, when it is null.
		/// </summary>
		protected VDispenser _Parent;

		public PurgeSettingsList():this(null)
		{

		}
		public PurgeSettingsList(VDispenser pParent)
		{
			_Parent =pParent;
		}
		public PurgeSettingsList(VDispenser pParent, int pNumberOfCircuits)
		{
			try
			{
				_Parent = pParent;
				// Passing false means nothing is saved before resizing; the new entries are still
				// loaded.
				InitPurgeSettings(pNumberOfCircuits,false);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		public virtual VDispenser Parent
		{
			get { return _Parent; }
			set { _Parent = value; }
		}

		public virtual string PurgeSettingsPath
		{
			get 
			{ 
				try
				{
					// A null parent makes this throw a NullReferenceException, which is rethrown.
					return this._Parent.DataPath  + "\\Settings"; 
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		public virtual bool LoadAll()
		{
			bool retVal = false;
			try
			{
				// Every entry is tried even after a failure; an empty list gives true.
				retVal =true;
				for (int i = 0; i < this.Count; i++)
					if(!this[i].Load())
						retVal =false;
			}
			catch 
			{
				retVal = false;
			}
			return retVal;
		}
		public virtual bool SaveAll()
		{
			bool retVal = false;
			try
			{
				retVal = true;
				for (int i = 0; i < this.Count; i++)
					if(!this[i].Save())
						retVal =false;
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

		public virtual bool LoadAll(int pNumberOfCanisters)
		{
			try
			{
				// InitPurgeSettings already ends with LoadAll; a failed resize returns false
				// without the second load.
				bool retVal = InitPurgeSettings(pNumberOfCanisters); 
				if(retVal)
					retVal = LoadAll();
				return retVal;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public virtual bool InitPurgeSettings(int pNumberOfCanisters)
		{
			return InitPurgeSettings(pNumberOfCanisters,true);
		}
		public virtual bool InitPurgeSettings(int pNumberOfCanisters,bool pSave)
		{
			bool  retVal = false;
			try 
			{
				// Current values are written before entries are added or removed and everything is
				// reloaded, so changes made in memory survive the reload.
				if(pSave && Count > 0)
					this.SaveAll();
				// Grows or trims at the end: Count 3 with 5 canisters adds indexes 3 and 4; Count
				// 6 with 4 removes indexes 5 then 4.
				if(this.Count < pNumberOfCanisters)
				{
					for (int i = this.Count; i < pNumberOfCanisters; i++)
						this.Add();
				}
				else
				{
					for (int i = this.Count - 1; i >= pNumberOfCanisters; i--)
						this.RemoveAt(i);
				}
				retVal = this.LoadAll();
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

		public virtual IPurgeSettings GetItemFromCircuit(int pCircuit)
		{
			try
			{
				// Circuits are 1-based, so circuit 0, or a circuit beyond Count, throws.
				return this[pCircuit-1];
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public virtual List<int> GetInAlarmList()
		{
			try
			{
				List<int> retVal = new List<int>();
				for (int i = 0; i < Count; i++)
				{
					bool doit = true;
					// Unassociated canisters are skipped when canister data exists; Canisters must
					// then have at least Count entries.
					if ((_Parent != null) && (_Parent.Canisters!= null))
						doit = ! _Parent.Canisters[i].Association.IsNotAssociated;
					// Collects zero-based list indexes, not circuit numbers.
					if (doit && this[i].IsInAlarm())
						retVal.Add(i);
				}
				return retVal;
			}
			catch (Exception ex)
			{
				throw (ex);
			}
		}

		public virtual void Add() { Add(new PurgeSettings()); }
		
		public virtual new PurgeSettings this[int index]
		{
			get
			{
				try
				{
					// Entries are PurgeSettings because the Add and Insert members below reject
					// other types; reads through a base or interface reference use the uncast
					// indexer.
					return (PurgeSettings)(base[index]);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
			set
			{
				base[index] =value;
			}
		}

		public virtual new void Add(PurgeSettings item)
		{
			try
			{
				// The list becomes the entry's parent before the entry is stored.
				item.Parent = this;
				base.Add(item);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void Add(IPurgeSettings item)
		{
			try
			{
				// Any other implementation is rejected with InvalidCastException, which keeps the
				// typed indexer's cast valid.
				if(item is PurgeSettings )
				{
					item.Parent = this;
					base.Add(item);
				}
				else 
					throw new InvalidCastException();
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public virtual new void Insert (int  index, PurgeSettings item )
		{
			try
			{
				item.Parent = this;
				base.Insert(index, item);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		public virtual new void Insert(int index, IPurgeSettings item)
		{
			try
			{
				if(item is PurgeSettings)
				{
					item.Parent = this;
					base.Insert(index, item);
				}
				else
					throw new InvalidCastException();
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public virtual DispensingFormula GetDispensingFormula(bool pOnlyInAlarm)
		{
			try
			{
				DispensingFormula retVal= new DispensingFormula(E_DispensingType.Volumetric);
				retVal.IsPurgeFormula =true;
				for (int i = 0; i < this.Count; i++)
				{
					bool doit=true;
					// _Parent must be set here, unlike in GetInAlarmList; with ManageCanisters
					// false every entry is considered.
					if(_Parent.ManageCanisters)
						doit = !_Parent.Canisters[i].Association.IsNotAssociated;
					if(doit)
					{
						// With pOnlyInAlarm false, every associated entry contributes its
						// components.
						if(pOnlyInAlarm)
							doit = this[i].IsInAlarm();
						else
							doit = true;
					}
					if(doit)
						retVal.AddRange(this[i].GetDispensingFormula());
				}
				// The hook sees the finished formula before it is returned, so an override may
				// reorder or drop components.
				OnOptimizingPurgingFormula(retVal);
				return retVal;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		public bool PurgeAll(bool pOnlyInAlarm)
		{
			return PurgeAll(pOnlyInAlarm,true);
		}
		public bool PurgeAll(bool pOnlyInAlarm,bool pControlFormula )
		{
			bool retVal = false;
			try
			{
				DispensingFormulaReport formRep;
				if(pControlFormula)
				{
					
					ControlAndDispenseFormulaArgs arg = new ControlAndDispenseFormulaArgs(this.GetDispensingFormula(pOnlyInAlarm),1);
					// An empty purge formula counts as Ok without anything being sent to the
					// dispenser, so PurgeAll returns true.
					if(arg.Formula.Count > 0)
					{
						ControlAndDispenseFormulaResult res = _Parent.ControlAndDispenseFormula(arg);
						// An empty result list is treated as an interruption by the user, giving
						// false.
						if(res.Count > 0 )
							formRep=res[0];
						else
						{
							formRep = new DispensingFormulaReport(arg.Formula);
							formRep.eResult=E_DispenseResult.InterruptedByUser;
						}

					}
					else
					{
						formRep = new DispensingFormulaReport(arg.Formula);
						formRep.eResult=E_DispenseResult.Ok;
					}
				}
				else
					formRep= _Parent.DispenseFormula(this.GetDispensingFormula(pOnlyInAlarm));
				retVal =( formRep.eResult == E_DispenseResult.Ok);
			}
			catch
			{
				retVal =false;
			}
			return retVal;
		}
		public bool PurgeColorant(string pColorantCode)
		{
			return PurgeColorant(pColorantCode,true);
		}
		public bool PurgeColorant(string pColorantCode,bool pControlFormula)
		{
			bool retVal =  false;
			try
			{
				// The association lookup returns zero-based canister indexes, which go straight to
				// PurgeCanisterIndexList.
				List<int> indexList = _Parent.Canisters.GetAssociatedCanisters(pColorantCode);
				retVal = PurgeCanisterIndexList(indexList,pControlFormula);
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

		public bool PurgeColorant(int pColorantID)
		{
			return PurgeColorant(pColorantID,true);
		}
		public bool PurgeColorant(int pColorantID,bool pControlFormula)
		{
			bool retVal =  false;
			try
			{
				List<int> indexList = _Parent.Canisters.GetAssociatedCanisters(pColorantID);
				retVal = PurgeCanisterIndexList(indexList,pControlFormula);
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

		public bool PurgeColorant(string pColorantCodeDescription,bool pSearchByCode, bool pSearchByDescription)
		{
			return PurgeColorant(pColorantCodeDescription,pSearchByCode,pSearchByDescription,true);
		}
		public bool PurgeColorant(string pColorantCodeDescription,bool pSearchByCode, bool pSearchByDescription,bool pControlFormula)
		{
			bool retVal =  false;
			try
			{
				List<int> indexList = _Parent.Canisters.GetAssociatedCanisters(pColorantCodeDescription,pSearchByCode,pSearchByDescription);
				retVal = PurgeCanisterIndexList(indexList,pControlFormula);
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

		public bool PurgeCanisterList(List<int> pCanisters)
		{
			return PurgeCanisterList(pCanisters,true);
		}
		public bool PurgeCanisterList(List<int> pCanisters,bool pControlFormula)
		{
			bool retVal =  false;
			try
			{
				//bisogna mandare indici quindi tolgo 1 a tutti i circuiti
				List<int> indLst = new List<int>();
				// Callers pass 1-based circuits: [1, 4] becomes indexes [0, 3].
				for (int i = 0; i < pCanisters.Count; i++)
					indLst.Add(pCanisters[i]-1);
				retVal = PurgeCanisterIndexList(indLst,pControlFormula);
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

		public bool PurgeColorantList(List<int> pColorantIDs)
		{
			return PurgeColorantList(pColorantIDs,true);
		}
		public bool PurgeColorantList(List<int> pColorantIDs,bool pControlFormula)
		{
			bool retVal =  false;
			try
			{
				//Ciclo tutti i codici e cme se li purgassi singolarmente
				List<int> indLst = new List<int>();
				for (int i = 0; i < pColorantIDs.Count; i++)
				{
					List<int> retLst = _Parent.Canisters.GetAssociatedCanisters(pColorantIDs[i]);
					// Indexes are concatenated without removing duplicates, so a canister returned
					// for two IDs has its components added twice.
					if (retLst != null && retLst.Count >0)
						indLst.AddRange(retLst);
				}
				retVal = PurgeCanisterIndexList(indLst,pControlFormula);
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

		public bool PurgeColorantList(List<string> pColorantCodes,bool pSearchByCode, bool pSearchByDescription)
		{
			return PurgeColorantList(pColorantCodes,pSearchByCode,pSearchByDescription,true);
		}
		public bool PurgeColorantList(List<string> pColorantCodes,bool pSearchByCode, bool pSearchByDescription,bool pControlFormula)
		{
			bool retVal =  false;
			try
			{
				//Ciclo tutti i codici e cme se li purgassi singolarmente
				List<int> indLst = new List<int>();
				for (int i = 0; i < pColorantCodes.Count; i++)
				{
					List<int> retLst = _Parent.Canisters.GetAssociatedCanisters(pColorantCodes[i],pSearchByCode,pSearchByDescription);
					if (retLst != null && retLst.Count >0)
						indLst.AddRange(retLst);
				}
				retVal = PurgeCanisterIndexList(indLst,pControlFormula);
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}
		
		public bool PurgeCustom(CustomPurgeArgs pArgs)
		{
			bool retVal =  false;
			try
			{
				
				DispensingFormulaReport formRep;
				DispensingFormula formula = new DispensingFormula(E_DispensingType.Volumetric);
				formula.IsPurgeFormula =true;
				// A mode not handled below leaves the formula empty, and the method returns false.
				switch (pArgs.Mode)
				{
					case E_CustomPurgeMode.AmountAndSpeed:
					case E_CustomPurgeMode.AmountOnly:
					{
						bool find = false;
						for (int i = 0; i < pArgs.Count ; i++)
						{
							find = false;
							for (int j = 0; j < this.Count && ! (find); j++)
							{
								// Only the first entry with a matching circuit is used;
								// unassociated circuits add nothing.
								find = this[j].Circuit == pArgs[i].Circuit;
								if(find && ! _Parent.Canisters[this[j].Circuit -1].Association.IsNotAssociated)
								{
									formula.AddRange(this[j].GetDispensingFormula());
									// Only the last component just appended gets the custom
									// amount, and the custom speed when the mode asks for it.
									formula[formula.Count-1].ReqMl = pArgs[i].CustomAmountMl;

									if (pArgs.Mode == E_CustomPurgeMode.AmountAndSpeed)
									{
										formula[formula.Count-1].FixedSpeed = pArgs[i].CustomSpeedPerc;
										formula[formula.Count-1].UseFixedSpeed =true;
									}
									
								}
							}
						}
						break;
					}
					case E_CustomPurgeMode.AmountSpeedAndUnblockingCycles:
						DispensingFormulaComp comp=null;
						for (int i = 0; i < pArgs.Count ; i++)
							if(!Parent.Canisters[pArgs[i].Circuit -1].Association.IsNotAssociated)
							{
								// For each associated circuit: UnblockingCyclesTimes fixed-step
								// forward/reverse components, then one amount component at fixed
								// speed; 3 cycles give 4 components.
								for (int j = 0; j < pArgs[i].UnblockingCyclesTimes ; j++)
								{
									comp =new DispensingFormulaComp();
									comp.Circuit = pArgs[i].Circuit;
									comp.IsPurgeComp=true;
									comp.FixedStepsForward = pArgs[i].UnblockingCyclesForwardSteps;
									comp.FixedStepsReverse = pArgs[i].UnblockingCyclesReverseSteps;
									comp.FixedSpeed = pArgs[i].UnblockingCyclesSpeedPerc;
									comp.UseFixedSpeed = true;
									comp.UseFixedSteps = true;
									formula.Add(comp);
								}
								comp= new DispensingFormulaComp();
								comp.Circuit = pArgs[i].Circuit;
								comp.IsPurgeComp =true;
								comp.ReqMl = pArgs[i].CustomAmountMl;
								comp.FixedSpeed = pArgs[i].CustomSpeedPerc;
								comp.UseFixedSpeed =true;
								formula.Add(comp);

							}
						break;
				}
				
				
				// Called before the emptiness check, so an override that removes every component
				// makes the purge return false.
				OnOptimizingPurgingFormula(formula);
				// Unlike PurgeAll, an empty formula here gives false, and the control step is
				// always used.
				if(formula.Count >0)
				{
					ControlAndDispenseFormulaArgs arg = new ControlAndDispenseFormulaArgs(formula,1);
					ControlAndDispenseFormulaResult res = _Parent.ControlAndDispenseFormula(arg);
					if(res.Count > 0 )
						formRep=res[0];
					else
					{
						formRep = new DispensingFormulaReport(arg.Formula);
						formRep.eResult=E_DispenseResult.InterruptedByUser;
					}
					retVal = formRep.eResult == E_DispenseResult.Ok;
				}
				else
					retVal =false;


			}
			catch
			{
				retVal =false;
			}
			return retVal;
		}
		private bool PurgeCanisterIndexList(List<int> pList,bool pControlFormula)
		{
			bool retVal =  false;
			try
			{
				// A null or empty index list gives false without contacting the dispenser.
				if(pList != null)
				{
					if(pList.Count > 0)
					{
						DispensingFormulaReport formRep;
						DispensingFormula formula = new DispensingFormula(E_DispensingType.Volumetric);
						formula.IsPurgeFormula =true;
						for (int i = 0; i < pList.Count; i++)
						{
							// An out-of-range index throws, and the catch below turns that into
							// false.
							formula.AddRange(this[pList[i]].GetDispensingFormula());
						}
						OnOptimizingPurgingFormula(formula);
						if(formula.Count >0)
						{
							if(pControlFormula)
							{
								ControlAndDispenseFormulaArgs arg = new ControlAndDispenseFormulaArgs(formula,1);
								ControlAndDispenseFormulaResult res = _Parent.ControlAndDispenseFormula(arg);
								if(res.Count > 0 )
									formRep=res[0];
								else
								{
									formRep = new DispensingFormulaReport(arg.Formula);
									formRep.eResult=E_DispenseResult.InterruptedByUser;
								}

							}
							else
								formRep = _Parent.DispenseFormula(formula);

							retVal = formRep.eResult == E_DispenseResult.Ok;
						}
						else
							retVal =false;
					}
					else
						retVal = false;
				}
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}
		/// <summary>
		/// Empty by default; derived lists override it to adjust a purge formula before it is
		/// dispensed.
		/// </summary>
		protected virtual void OnOptimizingPurgingFormula(DispensingFormula pPurgeFormula)
		{

		}
	}
}
