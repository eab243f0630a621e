using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// The game's client. Lines the player sends queue until the link takes them; lines that arrive
/// for the player queue until World's next frame reads them (recv). While playing local, the
/// in-game server takes and gives them through getbf/sendbf; otherwise a TCP connection to
/// ip:DEFAULT_PORT pumps them.
/// </summary>
public class Network
{
    public const int DEFAULT_PORT = 7788;

    readonly StringBuilder outbf = new StringBuilder();
    readonly StringBuilder inbf = new StringBuilder();
    TcpClient tcp;
    public bool local;

    public bool linked => local || tcp != null;
    public bool connected => local || (tcp?.Connected ?? false);

    public string getbf() => local ? take() : "";

    public void sendbf(string data)
    {
        if (local) put(data);
    }

    string take()
    {
        lock (outbf)
        {
            string s = outbf.ToString();
            outbf.Clear();
            return s;
        }
    }

    void put(string data)
    {
        lock (inbf) inbf.Append(data);
    }

    public string[] recv()
    {
        lock (inbf)
        {
            string s = inbf.ToString();
            inbf.Clear();
            return s.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>Sends nothing while offline.</summary>
    public void send(string line)
    {
        if (linked) lock (outbf) outbf.Append(line + "\n");
    }

    public void connect(string ip)
    {
        var c = tcp = new TcpClient();
        new Thread(() =>
        {
            try
            {
                c.Connect(ip, DEFAULT_PORT);
                NetworkStream s = c.GetStream();
                new Thread(() =>
                {
                    try
                    {
                        var r = new StreamReader(s);
                        for (string line; (line = r.ReadLine()) != null;) put(line + "\n");
                    }
                    catch (Exception) { }
                    c.Close();
                }) { IsBackground = true }.Start();
                while (tcp == c && c.Connected)
                {
                    byte[] data = Encoding.UTF8.GetBytes(take());
                    s.Write(data, 0, data.Length);
                    Thread.Sleep(10);
                }
            }
            catch (Exception e)
            {
                World.Log("net: {0} {1}", ip, e.Message);
            }
            c.Close();
            if (tcp == c) tcp = null;
        }) { IsBackground = true }.Start();
    }

    public void close()
    {
        local = false;
        tcp?.Close();
        tcp = null;
        take();
    }
}
