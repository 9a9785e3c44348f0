namespace syriRo.Dispenser
{
    using System;

    internal static class ClassExtensions
    {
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
