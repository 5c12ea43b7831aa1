/*
 * Wraps the key-to-object data dictionary that map generation returns after its steps run.
 */
using System.Collections.Generic;

namespace Infrastructure
{
    public class GeneratedData
    {
        public Dictionary<string, object> mapData;

        public GeneratedData(Dictionary<string, object> mapData)
        {
            this.mapData = mapData;
        }
    }
}
