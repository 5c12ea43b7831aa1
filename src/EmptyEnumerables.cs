/*
 * Shares one empty list per element type, which EmptyIfNull returns instead of null.
 */
using System.Collections.Generic;

namespace Infrastructure
{
    public class EmptyEnumerables<T>
    {
        public static IEnumerable<T> EmptyEnumerable = new List<T>();
    }
}
