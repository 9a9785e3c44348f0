/*
 * Gives serializable areas typed access to their children, whose type must also be serializable.
 * GetCastedChild converts one child with `as`, and CastedChilds copies all of them into a fresh
 * list with a direct cast; both log any exception and rethrow it.
 */
using System;
using System.Collections.Generic;
using hStorageManagementPCL;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    public abstract class TELREVEXBaseRefreshableWriteableSerializableArea<T> : TELREVEXBaseRefreshableWriteableSerializableArea
        where T : TELREVEXBaseRefreshableWriteableSerializableArea
    {
        public T GetCastedChild(int pIndex)
        {
            try
            {
                // Returns null for a child of another type, and a bad index throws and reaches the
                // catch.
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
                    // Each call builds a new list, so changing the list leaves Childs unchanged.
                    var res = new List<T>();
                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult f in Childs)
                        {
                            // A child that is not a T throws here, so one mismatched child fails
                            // the whole list.
                            T tmp = (T)f;
                            res.Add(tmp);
                        }
                    }
                    return res;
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
