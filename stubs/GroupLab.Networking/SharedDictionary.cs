// Stand-in for the outside library GroupLab.Networking: a small replacement written from its
// callers in this program. See README.md, "Stand-ins".
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace GroupLab.Networking
{
	/// <summary>
	/// A connection to a dictionary held by a SharedDictionaryServer. Paths look like
	/// "/places/abc/name"; a path with "?" segments reads every matching Entry. Every read and
	/// write goes to the server; notifications of subscriptions arrive on the SynchronizingObject's
	/// thread when one is set, else on one event thread, in the order the server sent them.
	/// </summary>
	public class SharedDictionary
	{
		/// <summary>
		/// An ordered list of values, stored as one entry and appended to by setting "path#-0".
		/// </summary>
		[Serializable]
		public class Vector
		{
			private ArrayList items = new ArrayList();

			public int Count { get { return items.Count; } }

			public object this[int index] { get { return items[index]; } }

			internal int Add(object value)
			{
				return items.Add(value);
			}
		}

		/// <summary>
		/// One entry matched by a pattern.
		/// </summary>
		[Serializable]
		public class Entry
		{
			private string path;
			private object value;

			internal Entry(string path, object value)
			{
				this.path = path;
				this.value = value;
			}

			public string Path { get { return path; } }
			public object Value { get { return value; } }
		}

		private Stream stream;
		private bool closing;
		private string id;
		private object requestLock = new object(), replyLock = new object();
		private bool hasReply;
		private object reply;
		private int lastSubscription;
		private Dictionary<int, Subscription> subscriptions = new Dictionary<int, Subscription>();
		private BlockingCollection<ThreadStart> events;

		/// <summary>
		/// The server's address, "tcp://host:port".
		/// </summary>
		public string Url { get; set; }

		/// <summary>
		/// When set, notifications and ConnectionLost are raised through its BeginInvoke.
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject { get; set; }

		/// <summary>
		/// Raised when the server goes away while the dictionary is open.
		/// </summary>
		public event EventHandler ConnectionLost;

		/// <summary>
		/// This connection's id, given by the server when the dictionary opens.
		/// </summary>
		public string Id { get { return id; } }

		/// <summary>
		/// Connects to Url; throws when no server answers there.
		/// </summary>
		public void Open()
		{
			Uri uri = new Uri(Url);
			TcpClient client = new TcpClient(uri.Host, uri.Port);
			client.NoDelay = true;
			stream = client.GetStream();
			id = (string)Frame.Read(stream)[1];
			closing = false;
			events = new BlockingCollection<ThreadStart>();
			BlockingCollection<ThreadStart> queue = events;
			Thread eventThread = new Thread(delegate() { foreach (ThreadStart a in queue.GetConsumingEnumerable()) a(); });
			eventThread.IsBackground = true;
			eventThread.Start();
			Thread reader = new Thread(Read);
			reader.IsBackground = true;
			reader.Start(stream);
		}

		public void Close()
		{
			closing = true;
			Stream s = stream;
			if (s != null)
			{
				s.Close();
			}
		}

		/// <summary>
		/// The value at path (null when there is none), or, for a pattern, the matching Entry
		/// array. Setting "path#-0" appends to the vector at path; setting "path.transient" to a
		/// connection id makes the server remove path when that connection ends.
		/// </summary>
		public object this[string path]
		{
			get { return Request("get", path); }
			set { Request("set", path, value); }
		}

		/// <summary>
		/// Whether path, or any entry matching a pattern, exists.
		/// </summary>
		public bool Contains(string path)
		{
			return true.Equals(Request("contains", path));
		}

		/// <summary>
		/// Removes the entry at path and every entry below it.
		/// </summary>
		public void Remove(string path)
		{
			Request("remove", path);
		}

		internal int Subscribe(Subscription subscription)
		{
			int n;
			lock (subscriptions)
			{
				n = ++lastSubscription;
				subscriptions[n] = subscription;
			}
			Request("subscribe", n, subscription.Pattern);
			return n;
		}

		internal void Unsubscribe(int n)
		{
			lock (subscriptions)
			{
				subscriptions.Remove(n);
			}
			Request("unsubscribe", n);
		}

		/// <summary>
		/// Sends one request and waits for its reply; gives null once the connection is gone.
		/// </summary>
		private object Request(params object[] message)
		{
			lock (requestLock)
			{
				Stream s = stream;
				if (s == null)
				{
					return null;
				}
				lock (replyLock)
				{
					hasReply = false;
				}
				try
				{
					Frame.Write(s, message);
				}
				catch (Exception)
				{
					return null;
				}
				lock (replyLock)
				{
					while (!hasReply && stream != null)
					{
						Monitor.Wait(replyLock);
					}
					return hasReply ? reply : null;
				}
			}
		}

		private void Read(object state)
		{
			Stream s = (Stream)state;
			try
			{
				while (true)
				{
					object[] message = Frame.Read(s);
					string kind = (string)message[0];
					if (kind == "reply")
					{
						lock (replyLock)
						{
							reply = message[1];
							hasReply = true;
							Monitor.PulseAll(replyLock);
						}
					}
					else
					{
						Dispatch(delegate() { Deliver(message); });
					}
				}
			}
			catch (Exception)
			{
				lock (replyLock)
				{
					stream = null;
					Monitor.PulseAll(replyLock);
				}
				if (!closing)
				{
					Dispatch(delegate() { if (ConnectionLost != null) ConnectionLost(this, EventArgs.Empty); });
				}
				events.CompleteAdding();
			}
		}

		private void Dispatch(ThreadStart action)
		{
			if (SynchronizingObject != null)
			{
				try
				{
					SynchronizingObject.BeginInvoke(action, null);
				}
				catch (InvalidOperationException)
				{
					// the window is gone; nobody is left to notify
				}
			}
			else if (!events.IsAddingCompleted)
			{
				events.Add(action);
			}
		}

		private void Deliver(object[] message)
		{
			Subscription subscription;
			lock (subscriptions)
			{
				subscriptions.TryGetValue((int)message[1], out subscription);
			}
			if (subscription == null)
			{
				return;
			}
			if ((string)message[0] == "changed")
			{
				subscription.OnSubscriptionChanged();
			}
			else
			{
				subscription.OnNotified(new SubscriptionEventArgs((SubscriptionNotification)message[2], (string)message[3],
					message[4], message[5], (bool)message[6], (bool)message[7]));
			}
		}
	}

	/// <summary>
	/// Length-prefixed messages, each an object array, between clients and the server.
	/// </summary>
	internal static class Frame
	{
		public static void Write(Stream s, object[] message)
		{
			MemoryStream body = new MemoryStream();
			new BinaryFormatter().Serialize(body, message);
			lock (s)
			{
				s.Write(BitConverter.GetBytes((int)body.Length), 0, 4);
				s.Write(body.GetBuffer(), 0, (int)body.Length);
				s.Flush();
			}
		}

		public static object[] Read(Stream s)
		{
			byte[] body = ReadExactly(s, BitConverter.ToInt32(ReadExactly(s, 4), 0));
			return (object[])new BinaryFormatter().Deserialize(new MemoryStream(body));
		}

		private static byte[] ReadExactly(Stream s, int count)
		{
			byte[] buffer = new byte[count];
			for (int read = 0; read < count; )
			{
				int n = s.Read(buffer, read, count - read);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				read += n;
			}
			return buffer;
		}
	}
}
