// Stand-in for the game's lobby and game server: one UDP port that answers the server list, hands out
// player ids, relays every player's record to the players within view, and runs the minigame clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class GameServer
{
    class Client
    {
        public int id, derpynation;
        public float x, y, z, view2;
        public string record;
        public DateTime lastSeen;
    }

    readonly UdpClient socket;
    readonly int pieces;
    readonly Dictionary<IPEndPoint, Client> clients = new Dictionary<IPEndPoint, Client>();
    readonly System.Random random = new System.Random();
    int clock, nextId, sequence;
    volatile bool running = true;

    public int Port { get { return ((IPEndPoint)socket.Client.LocalEndPoint).Port; } }

    public GameServer(int port, int pieces, int clock)
    {
        socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        this.pieces = pieces;
        this.clock = clock;
        new Thread(Receive) { IsBackground = true }.Start();
        new Thread(Tick) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        var server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 25810, args.Length > 1 ? int.Parse(args[1]) : 16,
            args.Length > 2 ? int.Parse(args[2]) : 0);
        Console.WriteLine("Server on 127.0.0.1:" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Stop()
    {
        running = false;
        socket.Close();
    }

    void Send(IPEndPoint to, string message)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(message);
        try
        {
            socket.Send(bytes, bytes.Length, to);
        }
        catch (Exception)
        {
        }
    }

    void Receive()
    {
        while (running)
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            string[] lines;
            try
            {
                lines = Encoding.UTF8.GetString(socket.Receive(ref from)).Split('\n');
            }
            catch (Exception)
            {
                continue;
            }
            lock (clients)
            {
                Client client;
                clients.TryGetValue(from, out client);
                if (client != null)
                {
                    client.lastSeen = DateTime.UtcNow;
                }
                if (lines[0] == "Query")
                {
                    Send(from, "PlayerCount\n127.0.0.1;" + Port + ";" + clients.Count);
                }
                else if (lines[0] == "Connect")
                {
                    clients[from] = new Client { id = ++nextId, lastSeen = DateTime.UtcNow };
                    Console.WriteLine("Player " + nextId + " joined from " + from);
                    Send(from, "Connected\n" + nextId);
                }
                else if (lines[0] == "Update" && client != null && lines.Length >= 9)
                {
                    try
                    {
                        client.x = float.Parse(lines[3], CultureInfo.InvariantCulture);
                        client.y = float.Parse(lines[4], CultureInfo.InvariantCulture);
                        client.z = float.Parse(lines[5], CultureInfo.InvariantCulture);
                        client.view2 = float.Parse(lines[6], CultureInfo.InvariantCulture);
                        client.record = lines[7];
                        client.derpynation = int.Parse(lines[8]);
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
        }
    }

    void Tick()
    {
        DateTime nextSecond = DateTime.UtcNow.AddSeconds(1);
        while (running)
        {
            Thread.Sleep(70);
            lock (clients)
            {
                foreach (var gone in clients.Where(c => (DateTime.UtcNow - c.Value.lastSeen).TotalSeconds > 10).ToList())
                {
                    Console.WriteLine("Player " + gone.Value.id + " dropped");
                    clients.Remove(gone.Key);
                }
                sequence++;
                foreach (var to in clients)
                {
                    var update = new StringBuilder("Update\n" + sequence);
                    // A player's record is relayed only while that player has been heard from within the last second.
                    foreach (Client other in clients.Values.Where(o => o != to.Value && o.record != null && (DateTime.UtcNow - o.lastSeen).TotalSeconds <= 1))
                    {
                        float dx = other.x - to.Value.x, dy = other.y - to.Value.y, dz = other.z - to.Value.z;
                        if (dx * dx + dy * dy + dz * dz <= to.Value.view2)
                        {
                            update.Append("\n" + other.id + ":" + other.record);
                        }
                    }
                    Send(to.Key, update.ToString());
                }
                if (DateTime.UtcNow < nextSecond)
                {
                    continue;
                }
                nextSecond = nextSecond.AddSeconds(1);
                clock = (clock + 1) % 300;
                int inFallout = clients.Values.Count(c => c.derpynation == 1), inDerpy = clients.Values.Count(c => c.derpynation == 2);
                foreach (var to in clients)
                {
                    Send(to.Key, "Derp\n" + inFallout + "\n" + inDerpy + "\n" + clock + "\n" + to.Value.id + ":" + random.Next(pieces) + ":" +
                        random.Next(pieces) + ":" + random.Next(pieces));
                }
            }
        }
    }
}
