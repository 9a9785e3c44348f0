using System;

namespace HERO_License
{
    /// <summary>
    /// Base of the classes that work only once activated: ActivateClass succeeds only with the
    /// library's key (Common.ActivationKey); until then their members throw TypeLoadException.
    /// </summary>
    public class BaseActivatedClass : IActivatedClass
    {
        private bool _IsActive = false;
        private byte[] _ActivationKey = null;

        public virtual bool ActivateClass(byte[] pActivateKeys)
        {
            byte[] _key = Common.ActivationKey;
            bool _ok = pActivateKeys != null && pActivateKeys.Length == _key.Length;
            for (int i = 0; _ok && i < _key.Length; i++)
            {
                _ok = pActivateKeys[i] == _key[i];
            }
            if (_ok)
            {
                _ActivationKey = (byte[])pActivateKeys.Clone();
            }
            _IsActive = _ok;
            return _ok;
        }

        public virtual bool DeactivateClass()
        {
            _IsActive = false;
            return true;
        }

        public bool IsActive
        {
            get { return _IsActive; }
        }

        public byte[] ActivationKey
        {
            get { return _ActivationKey; }
            set { _ActivationKey = value; }
        }
    }
}
