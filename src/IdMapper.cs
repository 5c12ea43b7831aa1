/*
 * Assigns dense integer ids from 0 upward in first-seen order and maps them back to objects.
 */
using System.Collections.Generic;

namespace Infrastructure
{
	public class IdMapper<T>
	{
		protected List<T> entries;

		protected Dictionary<T, int> map;

		public IdMapper() {
			map = new Dictionary<T, int>();
			entries = new List<T>();
		}

		public int GetObjId(T obj) {
			if(map.ContainsKey(obj)) {
				return map[obj];
			}

			int id = entries.Count;
			entries.Add(obj);
			map[obj] = id;
			return id;
		}

		/// <summary>
		/// Unknown ids beyond the assigned range return default(T).
		/// </summary>
		public T GetObjFromId(int id) {
			if(entries.Count <= id) {
				return default(T);
			}

			return entries[id];
		}

		public IEnumerable<KeyValuePair<T, int>> GetAllMappings() {
			return map;
		}
	}
}
