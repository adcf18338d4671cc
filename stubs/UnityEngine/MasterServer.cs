// Stand-in for the Unity engine: MasterServer, HostData and Ping. No outside master server is ever
// contacted: whatever ipAddress says, a small replacement on this machine answers at
// 127.0.0.1:MasterServer.port (setting GAME_MASTER_SERVER_PORT, default 23466). The first process
// that registers a host starts it inside itself as a listener thread; later ones use it. A host
// stays listed while its registration connection is open. It speaks lines of tab-separated text:
// "R" and the host's fields registers or updates the host; "L" and a game type gets the matching
// hosts, one a line, and then the connection closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine
{
	public enum MasterServerEvent
	{
		/// <summary>
		/// This stub has only the two success values, while Unity's enum also has
		/// registration-failure values numbered below them.
		/// </summary>
		RegistrationSucceeded = 3, HostListReceived = 4
	}

	public class HostData
	{
		public bool useNat;
		public string gameType;
		public string gameName;
		public int connectedPlayers;
		public int playerLimit;
		public string[] ip;
		public int port;
		public bool passwordProtected;
		public string comment;
		public string guid;
	}

	public static class MasterServer
	{
		public static string ipAddress = "";
		public static int port = DefaultPort();

		static TcpListener listener;
		static Dictionary<TcpClient, string> hosts = new Dictionary<TcpClient, string>();
		static TcpClient registration;
		static StreamWriter registrationWriter;
		static string registered;
		static int registeredCount;
		static HostData[] hostList = new HostData[0];
		static object listRequest;

		static int DefaultPort()
		{
			string setting = Environment.GetEnvironmentVariable("GAME_MASTER_SERVER_PORT");
			return int.TryParse(setting, out int value) ? value : 23466;
		}

		public static void RegisterHost(string gameTypeName, string gameName) { RegisterHost(gameTypeName, gameName, ""); }

		public static void RegisterHost(string gameTypeName, string gameName, string comment)
		{
			if (!Network.isServer)
			{
				Debug.LogError("It's not possible to register a host until it is running.");
				return;
			}
			UnregisterHost();
			StartListener();
			try
			{
				registration = new TcpClient();
				registration.Connect(IPAddress.Loopback, port);
				registrationWriter = new StreamWriter(registration.GetStream()) { AutoFlush = true };
			}
			catch (SocketException)
			{
				UnregisterHost();
				Network.Post(() => Network.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed));
				return;
			}
			registered = string.Join("\t", Clean(gameTypeName), Clean(gameName), Clean(comment));
			SendRegistration();
			Network.Post(() => Network.Broadcast("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded));
		}

		public static void UnregisterHost()
		{
			registration?.Close();
			registration = null;
			registered = null;
		}

		public static void RequestHostList(string gameTypeName)
		{
			object request = listRequest = new object();
			int at = port;
			new Thread(() =>
			{
				List<HostData> found = new List<HostData>();
				try
				{
					using (TcpClient c = new TcpClient())
					{
						c.Connect(IPAddress.Loopback, at);
						StreamReader reader = new StreamReader(c.GetStream());
						new StreamWriter(c.GetStream()) { AutoFlush = true }.WriteLine("L\t" + Clean(gameTypeName));
						string line;
						while ((line = reader.ReadLine()) != null)
							found.Add(Parse(line.Split('\t')));
					}
				}
				catch (Exception e) when (e is SocketException || e is IOException)
				{
					Network.Post(() => { if (request == listRequest) Network.Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed); });
					return;
				}
				Network.Post(() =>
				{
					if (request != listRequest)
						return;
					hostList = found.ToArray();
					Network.Broadcast("OnMasterServerEvent", MasterServerEvent.HostListReceived);
				});
			}) { IsBackground = true }.Start();
		}

		public static HostData[] PollHostList() { return hostList; }

		static string Clean(string text) { return (text ?? "").Replace('\t', ' ').Replace('\n', ' '); }

		static HostData Parse(string[] f)
		{
			// Every listed host gets the loopback address as its only ip, and useNat stays false.
			return new HostData
			{
				gameType = f[0], gameName = f[1], comment = f[2], connectedPlayers = int.Parse(f[3]), playerLimit = int.Parse(f[4]),
				port = int.Parse(f[5]), guid = f[6], passwordProtected = f[7] == "True", ip = new[] { "127.0.0.1" }
			};
		}

		static void SendRegistration()
		{
			registeredCount = Network.connections.Length;
			try
			{
				registrationWriter.WriteLine("R\t" + registered + "\t" + (registeredCount + 1) + "\t" + (Network.maxConnections + 1) + "\t"
					+ Network.player.port + "\t" + Network.player.guid + "\t" + (Network.incomingPassword != ""));
			}
			catch (IOException) { }
		}

		// Once a frame: keeps the registered player count current.
		internal static void Update()
		{
			if (registration != null && Network.connections.Length != registeredCount)
				SendRegistration();
		}

		internal static void Reset()
		{
			UnregisterHost();
			listener?.Stop();
			listener = null;
			lock (hosts)
				hosts.Clear();
			hostList = new HostData[0];
			listRequest = null;
			ipAddress = "";
			port = DefaultPort();
		}

		// ---- the replacement master server ----

		static void StartListener()
		{
			if (listener != null)
				return;
			TcpListener socket = new TcpListener(IPAddress.Loopback, port);
			try { socket.Start(); }
			catch (SocketException) { return; }
			listener = socket;
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient c = socket.AcceptTcpClient();
						new Thread(() => Serve(c)) { IsBackground = true }.Start();
					}
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
			}) { IsBackground = true }.Start();
		}

		static void Serve(TcpClient c)
		{
			try
			{
				StreamReader reader = new StreamReader(c.GetStream());
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] f = line.Split(new[] { '\t' }, 2);
					if (f[0] == "R")
						lock (hosts)
							hosts[c] = f[1];
					else if (f[0] == "L")
					{
						StreamWriter writer = new StreamWriter(c.GetStream());
						lock (hosts)
							foreach (string host in hosts.Values)
								if (host.Split('\t')[0] == f[1])
									writer.WriteLine(host);
						writer.Flush();
						break;
					}
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
			lock (hosts)
				hosts.Remove(c);
			c.Close();
		}
	}

	// Measures a round trip on this machine, whatever the address.
	public sealed class Ping
	{
		public readonly string ip;
		public readonly int time = -1;

		/// <summary>
		/// The constructor measures the round trip synchronously, so isDone is always true, and a
		/// socket failure leaves time at -1. Unity's Ping finishes asynchronously, and isDone stays
		/// false until the reply comes.
		/// </summary>
		public Ping(string address)
		{
			ip = address;
			try
			{
				using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
				{
					s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
					var clock = System.Diagnostics.Stopwatch.StartNew();
					s.SendTo(new byte[1], s.LocalEndPoint);
					s.Receive(new byte[1]);
					time = (int)clock.ElapsedMilliseconds;
				}
			}
			catch (SocketException) { }
		}

		public bool isDone { get { return true; } }
	}
}
