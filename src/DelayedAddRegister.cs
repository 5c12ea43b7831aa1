/*
 * Collects added and removed items and reports them later in one batch through the two callbacks
 * given to the constructor. ObjectAdded and ObjectRemoved cancel each other for the same item, so
 * only the last call before CallHandlers counts. CallHandlers runs onAdd for each pending addition
 * first, then onRemove for each pending removal, and then empties both sets.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure
{
    public class DelayedAddRegister<T>
    {
        private Action<T> onAdd;
        private Action<T> onRemove;
        private HashSet<T> objects;
        private HashSet<T> removedObjects;
        private bool dirty;

        public DelayedAddRegister(Action<T> onAdd, Action<T> onRemove)
        {
            this.onAdd = onAdd;
            this.onRemove = onRemove;
            this.objects = new HashSet<T>();
            this.removedObjects = new HashSet<T>();
        }

        public void ObjectAdded(T obj)
        {
            objects.Add(obj);
            removedObjects.Remove(obj);
            dirty = true;
        }

        public void ObjectRemoved(T obj)
        {
            objects.Remove(obj);
            removedObjects.Add(obj);
            dirty = true;
        }

        public void CallHandlers()
        {
            // Nothing is enumerated when no add or remove happened since the last batch.
            if (!dirty) return;
            foreach (var obj in objects)
            {
                onAdd(obj);
            }
            
            foreach (var obj in removedObjects)
            {
                onRemove(obj);
            }

            // Clearing means each item is reported once; an added item is not reported again on
            // later calls.
            objects.Clear();
            removedObjects.Clear();
            dirty = false;
        }
    }
}
