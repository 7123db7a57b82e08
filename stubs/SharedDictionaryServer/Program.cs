// Stand-in for the server of the outside library GroupLab.Networking. See README.md, "Stand-ins".
using System;
using System.Threading;
using GroupLab.Networking;

namespace SharedDictionaryServer
{
	/// <summary>
	/// Runs a shared-dictionary server on the port given as the first argument until killed.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			GroupLab.Networking.SharedDictionaryServer server = new GroupLab.Networking.SharedDictionaryServer(int.Parse(args[0]));
			server.Start();
			Console.WriteLine("Shared dictionary server listening on port " + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
