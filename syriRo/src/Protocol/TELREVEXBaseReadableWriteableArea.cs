/*
 * This generic base gives typed access to the children of a read-write area, either by index or as
 * a list cast to T.
 */
using hStorageManagementPCL;
using System;
using System.Collections.Generic;

namespace syriRo.Protocol
{
    public abstract class TELREVEXBaseReadableWriteableArea<T> : TELREVEXBaseReadableWriteableArea where T : TELREVEXBaseReadableWriteableArea
    {
        public T GetCastedChild(int pIndex)
        {
            try
            {
                // The `as` cast gives null for a child that is not a T, while an index out of
                // range is logged and rethrown.
                return Childs[pIndex] as T;
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public List<T> CastedChilds
        {
            get
            {
                try
                {
                    List<T> retValue = new List<T>();

                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult child in Childs)
                        {
                            // A child that is not a T throws InvalidCastException here, which is
                            // logged and rethrown.
                            T item = (T)child;
                            retValue.Add(item);
                        }
                    }

                    return retValue;
                }
                catch (Exception ex)
                {                    
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }
    }
}
