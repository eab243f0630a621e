// Stand-in for the game's server (gamelink): relays every line from any player to every player
// and writes each line to its log file. Compiled into the game, as getport() is the game's port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace gamelink
{
    public class TcpServer
    {
        readonly int port;
        readonly string logfile;
        readonly Func<string> getbf;
        readonly Action<string> sendbf;
        readonly List<StreamWriter> players = new List<StreamWriter>();
        static readonly object loglock = new object();

        public TcpServer(int port, bool verbose, string logfile, bool local, Func<string> getbf = null, Action<string> sendbf = null)
        {
            this.port = port;
            this.logfile = logfile;
            this.getbf = getbf;
            this.sendbf = sendbf;
        }

        public static int getport() => Network.DEFAULT_PORT;

        /// <summary>Blocks: listens on every interface and serves each player on its own thread.</summary>
        public void run()
        {
            if (getbf != null) background(serve_local);
            var listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                log("listen failed: " + e.Message);
                return;
            }
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                background(() => serve(client));
            }
        }

        public void detach() => background(run);

        static void background(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        void log(string line)
        {
            lock (loglock) File.AppendAllText(logfile, line + "\n");
        }

        void relay(string line)
        {
            log(line);
            lock (players)
            {
                sendbf?.Invoke(line + "\n");
                foreach (StreamWriter w in players.ToArray())
                {
                    try { w.WriteLine(line); }
                    catch (Exception) { players.Remove(w); }
                }
            }
        }

        void serve(TcpClient client)
        {
            StreamWriter w = null;
            try
            {
                NetworkStream s = client.GetStream();
                w = new StreamWriter(s) { AutoFlush = true };
                lock (players) players.Add(w);
                var r = new StreamReader(s);
                for (string line; (line = r.ReadLine()) != null;) relay(line);
            }
            catch (Exception) { }
            lock (players) players.Remove(w);
            client.Close();
        }

        /// <summary>The in-game player, served through getbf/sendbf with no socket.</summary>
        void serve_local()
        {
            while (true)
            {
                foreach (string line in getbf().Split('\n', StringSplitOptions.RemoveEmptyEntries)) relay(line);
                Thread.Sleep(10);
            }
        }
    }
}
