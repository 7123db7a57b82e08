// Stand-in for the server of the outside library GroupLab.Networking: a small replacement
// written from the callers in this program. See README.md, "Stand-ins".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GroupLab.Networking
{
	/// <summary>
	/// Holds one dictionary for every SharedDictionary connected on its TCP port: applies each
	/// write, tells every matching subscription, and removes a connection's transient entries when
	/// that connection ends.
	/// </summary>
	public class SharedDictionaryServer
	{
		private class Connection
		{
			public string Id;
			public Stream Stream;
		}

		private class Watch
		{
			public Connection Connection;
			public int Id;
			public string Pattern;
		}

		private const string TransientSuffix = ".transient";
		private const string AppendSuffix = "#-0";

		private TcpListener listener;
		private SortedDictionary<string, object> entries = new SortedDictionary<string, object>(StringComparer.Ordinal);
		private Dictionary<string, string> transients = new Dictionary<string, string>();
		private List<Watch> watches = new List<Watch>();
		private List<Connection> connections = new List<Connection>();
		private int lastConnection;

		/// <summary>
		/// Listens on port of this machine's loopback and every other address; 0 takes a free
		/// port, which Port then gives.
		/// </summary>
		public SharedDictionaryServer(int port)
		{
			listener = new TcpListener(IPAddress.Any, port);
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public void Start()
		{
			listener.Start();
			Thread accept = new Thread(Accept);
			accept.IsBackground = true;
			accept.Start();
		}

		public void Stop()
		{
			listener.Stop();
			lock (entries)
			{
				foreach (Connection c in connections.ToArray())
				{
					c.Stream.Close();
				}
			}
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					client.NoDelay = true;
					Connection c = new Connection();
					c.Stream = client.GetStream();
					lock (entries)
					{
						c.Id = "connection-" + (++lastConnection);
						connections.Add(c);
						Send(c, "hello", c.Id);
					}
					Thread serve = new Thread(Serve);
					serve.IsBackground = true;
					serve.Start(c);
				}
			}
			catch (SocketException)
			{
				// the listener was stopped
			}
		}

		private void Serve(object state)
		{
			Connection c = (Connection)state;
			try
			{
				while (true)
				{
					object[] request = Frame.Read(c.Stream);
					lock (entries)
					{
						Handle(c, request);
					}
				}
			}
			catch (Exception)
			{
				lock (entries)
				{
					connections.Remove(c);
					watches.RemoveAll(delegate(Watch w) { return w.Connection == c; });
					foreach (KeyValuePair<string, string> t in new List<KeyValuePair<string, string>>(transients))
					{
						if (t.Value == c.Id)
						{
							Remove(t.Key);
						}
					}
				}
				c.Stream.Close();
			}
		}

		private void Handle(Connection c, object[] request)
		{
			string kind = (string)request[0];
			if (kind == "subscribe")
			{
				Watch w = new Watch();
				w.Connection = c;
				w.Id = (int)request[1];
				w.Pattern = (string)request[2];
				watches.Add(w);
				Send(c, "reply", null);
				foreach (KeyValuePair<string, object> e in Matching(w.Pattern))
				{
					Send(c, "note", w.Id, SubscriptionNotification.Add, e.Key, e.Value, null, false, false);
				}
				Send(c, "changed", w.Id);
				return;
			}
			object result = null;
			string path = request[1] as string ?? "";
			if (kind == "unsubscribe")
			{
				watches.RemoveAll(delegate(Watch w) { return w.Connection == c && w.Id == (int)request[1]; });
			}
			else if (kind == "get" && IsPattern(path))
			{
				List<SharedDictionary.Entry> found = new List<SharedDictionary.Entry>();
				foreach (KeyValuePair<string, object> e in Matching(path))
				{
					found.Add(new SharedDictionary.Entry(e.Key, e.Value));
				}
				result = found.ToArray();
			}
			else if (kind == "get")
			{
				entries.TryGetValue(path, out result);
			}
			else if (kind == "contains")
			{
				result = IsPattern(path) ? Matching(path).Count > 0 : entries.ContainsKey(path);
			}
			else if (kind == "remove")
			{
				Remove(path);
			}
			else if (kind == "set")
			{
				Set(path, request[2]);
			}
			Send(c, "reply", result);
		}

		private void Set(string path, object value)
		{
			object previous;
			bool existed = entries.TryGetValue(path, out previous);
			if (path.EndsWith(TransientSuffix))
			{
				transients[path.Substring(0, path.Length - TransientSuffix.Length)] = value as string;
			}
			else if (path.EndsWith(AppendSuffix))
			{
				path = path.Substring(0, path.Length - AppendSuffix.Length);
				SharedDictionary.Vector vector;
				entries.TryGetValue(path, out previous);
				vector = previous as SharedDictionary.Vector;
				if (vector == null)
				{
					vector = new SharedDictionary.Vector();
					entries[path] = vector;
				}
				vector.Add(value);
				Notify(path, SubscriptionNotification.Add, value, null, false, true);
			}
			else
			{
				entries[path] = value;
				Notify(path, existed ? SubscriptionNotification.Change : SubscriptionNotification.Add, value, previous, existed, false);
			}
		}

		/// <summary>
		/// Removes path and everything below it, deepest first, telling the subscriptions.
		/// </summary>
		private void Remove(string path)
		{
			List<string> gone = new List<string>();
			foreach (string key in entries.Keys)
			{
				if (key == path || key.StartsWith(path + "/"))
				{
					gone.Insert(0, key);
				}
			}
			transients.Remove(path);
			foreach (string key in gone)
			{
				object previous = entries[key];
				entries.Remove(key);
				transients.Remove(key);
				Notify(key, SubscriptionNotification.Remove, null, previous, true, false);
			}
		}

		private void Notify(string path, SubscriptionNotification reason, object value, object previous, bool hasPrevious, bool hasIndex)
		{
			foreach (Watch w in watches)
			{
				if (Matches(w.Pattern, path))
				{
					Send(w.Connection, "note", w.Id, reason, path, value, previous, hasPrevious, hasIndex);
				}
			}
		}

		private List<KeyValuePair<string, object>> Matching(string pattern)
		{
			List<KeyValuePair<string, object>> found = new List<KeyValuePair<string, object>>();
			foreach (KeyValuePair<string, object> e in entries)
			{
				if (Matches(pattern, e.Key))
				{
					found.Add(e);
				}
			}
			return found;
		}

		private static bool IsPattern(string path)
		{
			return Array.IndexOf(path.Split('/'), "?") >= 0;
		}

		private static bool Matches(string pattern, string path)
		{
			string[] p = pattern.Split('/'), s = path.Split('/');
			if (p.Length != s.Length)
			{
				return false;
			}
			for (int i = 0; i < p.Length; i++)
			{
				if (p[i] != "?" && p[i] != s[i])
				{
					return false;
				}
			}
			return true;
		}

		private static void Send(Connection c, params object[] message)
		{
			try
			{
				Frame.Write(c.Stream, message);
			}
			catch (Exception)
			{
				// the connection is ending; its own thread cleans up
			}
		}
	}
}
