using System;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;

namespace SideItem
{
	/// <summary>
	/// Handler signature for a change of an item's importance.
	/// </summary>
	public delegate void ChangeEventHandler(object sender, ChangeEventArgs e);

	/// <summary>
	/// An item plug-in shown in a place: a tile in the bar, a transient view in its tooltip and a
	/// separate window.
	/// </summary>
	public interface IItem
	{
		/// <summary>
		/// Fired when the item changes; its importance says how far the tile should grow (or
		/// shrink, when negative).
		/// </summary>
		event ChangeEventHandler ItemChanged;

		int MaxHeight();

		int MinHeight();

		Control GetTile(int focus);

		/// <summary>
		/// Starts the item over its data at path in the shared dictionary.
		/// </summary>
		void StartItem(SharedDictionary sd, string path, bool master, string currentUserKey);

		void StopItem();

		void SetWidth(int width);

		void SeparateItem();

		Control GetTransientFocus(Size size);
	}

	/// <summary>
	/// Carries how important a change of an item is.
	/// </summary>
	public class ChangeEventArgs : EventArgs
	{
		private int importance;

		public ChangeEventArgs(int importance)
		{
			this.importance = importance;
		}

		public int Importance
		{
			get { return importance; }
		}
	}

	/// <summary>
	/// Names the item type an IItem class implements, as stored in an item's "type".
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ItemNameAttribute : Attribute
	{
		private string name;

		public ItemNameAttribute(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}
}
