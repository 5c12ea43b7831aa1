/*
 * Adapts an enumerator factory into an IEnumerable so iterator methods can be used in foreach and
 * LINQ; each GetEnumerator call invokes the factory, giving a fresh pass. The second constructor
 * flattens a sequence of sequences lazily, in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Infrastructure
{
    public class ToEnumerable<T> : IEnumerable<T>
    {
        public Func<IEnumerator<T>> getEnumerator;

        public ToEnumerable(Func<IEnumerator<T>> getEnumerator)
        {
            this.getEnumerator = getEnumerator;
        }

        public ToEnumerable(IEnumerable<IEnumerable<T>> listOfLists)
        {
            getEnumerator = () => GetEnumeratorForListOfObjects(listOfLists);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return getEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return getEnumerator();
        }

        public static IEnumerator<T> GetEnumeratorForListOfObjects(IEnumerable<IEnumerable<T>> listOfLists)
        {
            foreach (var subList in listOfLists)
            {
                foreach (var obj in subList)
                {
                    yield return obj;
                }
            }
        }
    }
}
