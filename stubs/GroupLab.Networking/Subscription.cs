// Stand-in for the outside library GroupLab.Networking: a small replacement written from its
// callers in this program. See README.md, "Stand-ins".
using System;
using System.ComponentModel;

namespace GroupLab.Networking
{
	/// <summary>
	/// Why a subscription was notified. New and Add name the same event, as do Deleted and Remove.
	/// </summary>
	public enum SubscriptionNotification
	{
		Add,
		New = Add,
		Remove,
		Deleted = Remove,
		Change
	}

	public delegate void SubscriptionEventHandler(object sender, SubscriptionEventArgs e);
	public delegate void SubscriptionChangedEventHandler(object sender, SubscriptionChangedEventArgs e);

	/// <summary>
	/// One change of an entry that matches a subscription's pattern.
	/// </summary>
	public class SubscriptionEventArgs : EventArgs
	{
		private SubscriptionNotification reason;
		private string path;
		private object value, previousValue;
		private bool hasPreviousValue, hasIndex;

		public SubscriptionEventArgs(SubscriptionNotification reason, string path, object value, object previousValue, bool hasPreviousValue, bool hasIndex)
		{
			this.reason = reason;
			this.path = path;
			this.value = value;
			this.previousValue = previousValue;
			this.hasPreviousValue = hasPreviousValue;
			this.hasIndex = hasIndex;
		}

		public SubscriptionNotification Reason { get { return reason; } }
		public string Path { get { return path; } }
		public object Value { get { return value; } }
		public object PreviousValue { get { return previousValue; } }
		public bool HasPreviousValue { get { return hasPreviousValue; } }
		/// <summary>
		/// True when Value is one element appended to the vector at Path.
		/// </summary>
		public bool HasIndex { get { return hasIndex; } }
	}

	/// <summary>
	/// Raised once a subscription is live, after the entries that already matched were notified.
	/// </summary>
	public class SubscriptionChangedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Watches the entries whose path matches Pattern, where "?" stands for one path segment.
	/// </summary>
	public class Subscription : ISupportInitialize
	{
		private SharedDictionary dictionary;
		private string pattern;
		private bool enabled = true;
		private bool initializing;
		private int id;

		public event SubscriptionEventHandler Notified;
		public event SubscriptionChangedEventHandler SubscriptionChanged;

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
			Update();
		}

		public SharedDictionary Dictionary
		{
			get { return dictionary; }
			set { if (dictionary != value) { Stop(); dictionary = value; Update(); } }
		}

		public string Pattern
		{
			get { return pattern; }
			set { if (pattern != value) { Stop(); pattern = value; Update(); } }
		}

		public bool Enabled
		{
			get { return enabled; }
			set { if (enabled != value) { enabled = value; Update(); } }
		}

		private void Stop()
		{
			if (id != 0)
			{
				dictionary.Unsubscribe(id);
				id = 0;
			}
		}

		private void Update()
		{
			if (initializing)
			{
				return;
			}
			if (!enabled)
			{
				Stop();
			}
			else if (id == 0 && dictionary != null && pattern != null)
			{
				id = dictionary.Subscribe(this);
			}
		}

		internal void OnNotified(SubscriptionEventArgs e)
		{
			if (Notified != null)
			{
				Notified(this, e);
			}
		}

		internal void OnSubscriptionChanged()
		{
			if (SubscriptionChanged != null)
			{
				SubscriptionChanged(this, new SubscriptionChangedEventArgs());
			}
		}
	}
}
