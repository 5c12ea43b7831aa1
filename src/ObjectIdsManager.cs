/*
 * Hands out sequential numeric ids from a counter held in a separate serializable state object, so
 * whoever keeps that state keeps the sequence.
 */
using System;
using UnityEngine;

namespace Infrastructure
{
    public class ObjectIdsManager
    {
        ObjectIdsManagerState state;

        public ObjectIdsManager(ObjectIdsManagerState state)
        {
            this.state = state;
        }

        public uint GetNextId()
        {
            // Post-increment returns the current value, so a fresh state yields 0, 1, 2 and so on.
            uint result = state.nextId++;

            if(state.nextId == uint.MaxValue)
            {
                Debug.LogError("Id manager reached a cycle!!!");
            }

            return result;
        }
    }

    [Serializable]
    public class ObjectIdsManagerState
    {
        public uint nextId;

        public ObjectIdsManagerState()
        {
            nextId = 0;
        }
    }
}
