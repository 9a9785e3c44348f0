namespace HERO_License
{
    /// <summary>
    /// Interface for objects that must be activated by an activation key
    /// </summary>
    public interface IActivatedClass
    {
        /// <summary>
        /// Returns whether the supplied key activated the object.
        /// </summary>
        bool ActivateClass(byte[] pActivateKeys);

        bool DeactivateClass();

        bool IsActive { get; }

        byte[] ActivationKey { get; set; }
    }
}
