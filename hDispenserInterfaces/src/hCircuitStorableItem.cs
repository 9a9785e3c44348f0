using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// A stored item of a circuit (its settings, its local data): the parent circuit, and the file
    /// named by a prefix and the circuit's number in the circuits folder of a section.
    /// </summary>
    public abstract class hCircuitStorableItem : hStorableBaseItem
    {
        protected ICircuit _Parent;

        public ICircuit Parent { get { return _Parent; } }

        /// <summary>The file: the prefix and the number (index + 1), in the section's circuits folder.</summary>
        protected void SetCircuitFile(string pPrefix, int pIndex, E_StorableItemSection pSection)
        {
            FileName = pPrefix + (pIndex + 1).ToString() + _FileExtension;
            FilePath = _Parent.ParentDispenser.GetPathForSection(pSection, E_StorableItemSectionOwner.Circuits, true);
        }

        public virtual void Dispose()
        {
            _Parent = null;
        }
    }
}
