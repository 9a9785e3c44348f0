namespace syriRo.Dispenser
{
    using System;

    internal static class ClassExtensions
    {
        internal static bool IsNull(this object pValue)
        {
            return pValue == null;
        }

        /// <summary>
        /// Convert an int to a Boolean
        /// </summary>
        /// <param name="origValue">hint</param>
        /// <returns>Boolean equivalent</returns>
        internal static bool ToBool(this int origValue)
        {
            // Any non-zero value, negative ones included, maps to true; only zero gives false.
            return (origValue == 0 ? false : true);
        }
    }
}
