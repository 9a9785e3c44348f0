/*
 * Adds up use totals per product in a collection keyed on the upper-cased code, so "abc" and "ABC"
 * share one item. AddUse normally adds to this collection. When ManageCustomers is on and a log
 * period is given, it adds instead to a child collection for that period's folder, creating the
 * child on first use and keeping it in Customers. Clone copies the settings and shares the same
 * LinkedCustomer reference. It copies the customer collection through its own Clone and each item
 * through its Clone.
 */
using System;
using System.Collections.ObjectModel;

namespace EvsaBex
{
    /// <summary>
    /// Use statistics keyed by product code (case ignored). With ManageCustomers the uses go to one
    /// collection per customer folder, in Customers.
    /// </summary>
    public class UseStatisticCollection : KeyedCollection<string, UseStatisticItem>, ICloneable
    {
        public enum E_FilterType
        {
            Equal,
            StartWith,
            Contain
        }

        private bool _ManageCustomers;
        private string _CustomerFolderName = "";
        private LogCustomer _LinkedCustomer;
        private CustomerUseStatisticCollection _Customers = new CustomerUseStatisticCollection();

        /// <summary>
        /// AddUse looks items up with pCode.ToUpper(), the same current-culture rule used here, so
        /// both spellings of a code reach one key.
        /// </summary>
        protected override string GetKeyForItem(UseStatisticItem item)
        {
            return item.Code.ToUpper();
        }

        public bool ManageCustomers
        {
            get { return _ManageCustomers; }
            set { _ManageCustomers = value; }
        }

        public string CustomerFolderName
        {
            get { return _CustomerFolderName; }
            set { _CustomerFolderName = value; }
        }

        public LogCustomer LinkedCustomer
        {
            get { return _LinkedCustomer; }
            set { _LinkedCustomer = value; }
        }

        public CustomerUseStatisticCollection Customers
        {
            get { return _Customers; }
            set { _Customers = value; }
        }

        public void AddUse(string pCode, double pMl, double pG, LogPeriod pFile)
        {
            AddUse(pCode, pMl, pG, 1, pFile);
        }

        /// <summary> Adds pUses uses of pMl and pG each to the code's item, created when new </summary>
        public void AddUse(string pCode, double pMl, double pG, int pUses, LogPeriod pFile)
        {
            UseStatisticCollection Target = this;
            // A null pFile always lands in this collection, even with ManageCustomers on.
            if (_ManageCustomers && pFile != null)
            {
                if (!_Customers.ExistKey(pFile.FolderName))
                {
                    // A child starts with ManageCustomers off, so its own AddUse never routes any
                    // further.
                    UseStatisticCollection Customer = new UseStatisticCollection();
                    Customer.CustomerFolderName = pFile.FolderName;
                    _Customers.Add(Customer);
                }
                Target = _Customers[pFile.FolderName];
            }
            // A new code first gets an empty item, and then the indexer below adds the amounts, so
            // the first use and later ones take the same path. Calls with "ab" and "AB" both reach
            // the item keyed "AB".
            if (!Target.Contains(pCode.ToUpper()))
            {
                Target.Add(new UseStatisticItem(pCode));
            }
            Target[pCode.ToUpper()].AddUse(pMl, pG, pUses);
        }

        public object Clone()
        {
            // Creating the runtime type lets a subclass clone to its own type. That type needs a
            // public parameterless constructor.
            UseStatisticCollection Clone = (UseStatisticCollection)Activator.CreateInstance(GetType());
            Clone._ManageCustomers = _ManageCustomers;
            Clone._CustomerFolderName = _CustomerFolderName;
            Clone._LinkedCustomer = _LinkedCustomer;
            Clone._Customers = (CustomerUseStatisticCollection)_Customers.Clone();
            foreach (UseStatisticItem Item in this)
            {
                Clone.Add((UseStatisticItem)Item.Clone());
            }
            return Clone;
        }
    }
}
