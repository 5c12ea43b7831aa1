/*
 * Records add and remove notifications for objects and replays them later, in the order they
 * arrived, through the two handlers given at construction. Callers report changes at any time with
 * ObjectAdded or ObjectRemoved, then call CallHandlers at a chosen point to deliver them all at
 * once.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure
{
    public class OrderedDelayedAddRegister<T>
    {
        private Action<T> onAdd;
        private Action<T> onRemove;

        private List<Pair<T, bool>> addRemoveEvents;

        private bool dirty;

        public OrderedDelayedAddRegister(Action<T> onAdd, Action<T> onRemove)
        {
            this.onAdd = onAdd;
            this.onRemove = onRemove;

            this.addRemoveEvents = new List<Pair<T, bool>>();
        }

        public void ObjectAdded(T obj)
        {
            // True is added = true
            addRemoveEvents.Add(new Pair<T, bool>(obj, true));
            dirty = true;
        }

        public void ObjectRemoved(T obj)
        {
            // False is added = false
            addRemoveEvents.Add(new Pair<T, bool>(obj, false));
            dirty = true;
        }

        public void CallHandlers()
        {
            // The dirty flag lets repeated calls with nothing queued return at once.
            if (!dirty)
            {
                return;
            }

            foreach (Pair<T, bool> pair in addRemoveEvents)
            {
                if (pair.second)
                {
                    onAdd(pair.first);
                }
                else
                {
                    onRemove(pair.first);
                }
            }
            addRemoveEvents.Clear();
            dirty = false;
        }
    }
}
