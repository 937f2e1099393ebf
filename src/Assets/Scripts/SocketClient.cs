using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class SocketClient : MonoBehaviour
{
    public const string DefaultServer = "pool.ntp.org";
    public const string ServerEnvVar = "NTP_SERVER";
    public const string ServerPrefsKey = "NtpServer";
    private const int NtpPort = 123;
    private const int TimeoutMs = 1500;

    private static SocketClient instance;
    private static readonly ConcurrentQueue<byte[]> replies = new ConcurrentQueue<byte[]>();
    private static readonly ConcurrentQueue<string> failures = new ConcurrentQueue<string>();

    public static void StartClient()
    {
        if (!instance)
        {
            instance = new GameObject("SocketClient").AddComponent<SocketClient>();
        }
        string server = Environment.GetEnvironmentVariable(ServerEnvVar);
        if (string.IsNullOrEmpty(server))
        {
            server = PlayerPrefs.GetString(ServerPrefsKey, DefaultServer);
        }
        Task.Run(() => Request(server));
    }

    private static async Task Request(string server)
    {
        try
        {
            string host = server;
            int port = NtpPort;
            int colon = server.LastIndexOf(':');
            if (colon > 0 && int.TryParse(server.Substring(colon + 1), out port))
            {
                host = server.Substring(0, colon);
            }
            else
            {
                port = NtpPort;
            }

            using (CancellationTokenSource timeout = new CancellationTokenSource(TimeoutMs))
            {
                IPAddress[] addresses = await Dns.GetHostAddressesAsync(host, timeout.Token);
                IPAddress address = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
                using (UdpClient udp = new UdpClient(address.AddressFamily))
                {
                    udp.Connect(address, port);
                    byte[] request = new byte[48];
                    request[0] = 0x1B; // version 3, mode 3 (client)
                    await udp.SendAsync(request, timeout.Token);
                    byte[] reply = (await udp.ReceiveAsync(timeout.Token)).Buffer;
                    // a server's reply (mode 4), not a "kiss-o'-death" (stratum 0)
                    if (reply.Length < 48 || (reply[0] & 7) != 4 || reply[1] == 0)
                    {
                        throw new InvalidOperationException("not an SNTP reply from " + server);
                    }
                    replies.Enqueue(reply);
                }
            }
        }
        catch (Exception e)
        {
            failures.Enqueue(e.Message);
        }
    }

    private void Update()
    {
        string failure;
        while (failures.TryDequeue(out failure))
        {
            Debug.Log("Could not get NTP time: " + failure);
        }
        byte[] reply;
        while (replies.TryDequeue(out reply))
        {
            if (GameSession.Instance)
            {
                GameSession.Instance.OnNTPTimeRecieved(reply);
            }
        }
    }
}
