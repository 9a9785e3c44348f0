using System;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Helpers the view models share.
    /// </summary>
    public static class VMsUtilities
    {
        /// <summary>
        /// Runs an action the page's control has set, if it has set one.
        /// </summary>
        public static void InvokeAction(Action pAction)
        {
            pAction?.Invoke();
        }
    }
}
