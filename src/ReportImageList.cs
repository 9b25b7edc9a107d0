/*
 * Images keyed by name, which the PDF step registers with the renderer under the same keys.
 */
using System.Collections.Generic;

namespace LanneZa
{
	public class ReportImageList
	{
		private Dictionary<string, byte[]> images;

		public Dictionary<string, byte[]> Images { get { return this.images; } }

		public ReportImageList()
		{
			this.images = new Dictionary<string, byte[]>(10);
		}

		/// <summary>
		/// Add throws on a duplicate key and GetImage throws on a missing one, while RemoveImage
		/// ignores a missing key.
		/// </summary>
		public void AddImage(string key, byte[] value)
		{
			this.images.Add(key, value);
		}

		public void RemoveImage(string key)
		{
			this.images.Remove(key);
		}

		public byte[] GetImage(string key)
		{
			return images[key];
		}
	}
}
