/*
 * Serializable holder for an IslandsMap.State, stored and restored through ISerializable under the
 * single key "islandsState".
 */
using System.Runtime.Serialization;

namespace Infrastructure
{
    [System.Serializable]
    public class IslandsData: ISerializable
    {
        public IslandsMap.State islandsState;

        public IslandsData()
        {
        }
 
        /// <summary>
        /// Deserialization constructor; the key must match the one GetObjectData writes.
        /// </summary>
        public IslandsData(SerializationInfo info, StreamingContext ctxt)
        {
            islandsState = (IslandsMap.State)info.GetValue("islandsState", typeof(IslandsMap.State));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("islandsState", this.islandsState);
        }
    }
}
