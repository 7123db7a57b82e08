// Stand-in for the outside library GroupLab.Networking: a small replacement written from its
// callers in this program. See README.md, "Stand-ins".
using System;
using System.Collections;

namespace GroupLab.Networking
{
	/// <summary>
	/// A string-keyed set of values stored as one entry of the shared dictionary.
	/// </summary>
	[Serializable]
	public class Map
	{
		private Hashtable values = new Hashtable();

		/// <summary>
		/// The value under key, or null when the map has none.
		/// </summary>
		public object this[string key]
		{
			get { return values[key]; }
			set { values[key] = value; }
		}

		public bool Contains(string key)
		{
			return values.ContainsKey(key);
		}
	}
}
