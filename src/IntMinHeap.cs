namespace Infrastructure
{
    /// <summary>
    /// Binary min-heap of int keys in 0..capacity-1 ordered by int priority. An index array holds
    /// each key's place in the heap, so HasKey and Update find a key in constant time.
    /// </summary>
    public class IntMinHeap
    {
        public struct Entry
        {
            public int key;
            public int priority;
        }

        private Entry[] entries;
        // Place of each key in entries, or -1 while the key is not in the heap.
        private int[] places;

        public int Count { get; private set; }

        public IntMinHeap(int capacity)
        {
            entries = new Entry[capacity];
            places = new int[capacity];
            for (int i = 0; i < capacity; i++)
            {
                places[i] = -1;
            }
        }

        public bool HasKey(int key)
        {
            return places[key] >= 0;
        }

        /// <summary>
        /// A key already in the heap only takes the new priority, so a key is never held twice.
        /// </summary>
        public void Insert(int key, int priority)
        {
            if (HasKey(key))
            {
                Update(key, priority);
                return;
            }

            Count++;
            Move(new Entry { key = key, priority = priority }, Count - 1);
            SiftUp(Count - 1);
        }

        /// <summary>
        /// Removes and returns the entry of least priority. The heap must not be empty.
        /// </summary>
        public Entry ExtractMin()
        {
            var min = entries[0];
            places[min.key] = -1;
            Count--;
            if (Count > 0)
            {
                Move(entries[Count], 0);
                SiftDown(0);
            }

            return min;
        }

        /// <summary>
        /// Gives a key in the heap a new priority, lower or higher.
        /// </summary>
        public void Update(int key, int priority)
        {
            entries[places[key]].priority = priority;
            SiftUp(places[key]);
            SiftDown(places[key]);
        }

        private void SiftUp(int place)
        {
            var entry = entries[place];
            while (place > 0)
            {
                var parent = (place - 1) / 2;
                if (entries[parent].priority <= entry.priority) break;
                Move(entries[parent], place);
                place = parent;
            }

            Move(entry, place);
        }

        private void SiftDown(int place)
        {
            var entry = entries[place];
            while (true)
            {
                var child = place * 2 + 1;
                if (child >= Count) break;
                if (child + 1 < Count && entries[child + 1].priority < entries[child].priority) child++;
                if (entry.priority <= entries[child].priority) break;
                Move(entries[child], place);
                place = child;
            }

            Move(entry, place);
        }

        private void Move(Entry entry, int place)
        {
            entries[place] = entry;
            places[entry.key] = place;
        }
    }
}
