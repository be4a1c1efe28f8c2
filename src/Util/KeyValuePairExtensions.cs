/*
 * Treats a pair as null when both key and value equal their defaults.
 */
using System.Collections.Generic;

namespace FenleBex.Util
{
    public static class KeyValuePairExtensions
    {
        public static bool IsNull<T, TU>(this KeyValuePair<T, TU> pair)
        {
            return pair.Equals(default(KeyValuePair<T, TU>));
        }
    }
}
