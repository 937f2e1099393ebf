/*
 * Asks an NTP server for the time on a background thread and hands the raw reply to GameSession on
 * the main thread. StartClient creates a host object on the first call. It takes the server from
 * the NTP_SERVER environment variable, else from PlayerPrefs, else a public pool, then starts the
 * thread. Request leaves either the reply or the error message in static fields. Update on the
 * main thread logs the error once, then takes the reply, clears it and passes it on.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class SocketClient : MonoBehaviour
{
    public const string ServerPrefsKey = "NtpServer";

    private static SocketClient instance;
    private static byte[] reply;
    private static string error;

    public static void StartClient()
    {
        if (!instance)
        {
            instance = new GameObject("SocketClient").AddComponent<SocketClient>();
        }
        string server = Environment.GetEnvironmentVariable("NTP_SERVER");
        if (string.IsNullOrEmpty(server))
        {
            server = PlayerPrefs.GetString(ServerPrefsKey, "pool.ntp.org");
        }
        Thread thread = new Thread(() => Request(server));
        thread.IsBackground = true;
        thread.Start();
    }

    private static void Request(string server)
    {
        try
        {
            string host = server;
            int port = 123;
            // Splits "host:port" at the last colon, so a value ending ":1234" uses port 1234. With
            // no colon, or one at the start, the default port 123 is kept.
            int colon = server.LastIndexOf(':');
            if (colon > 0)
            {
                host = server.Substring(0, colon);
                port = int.Parse(server.Substring(colon + 1));
            }

            byte[] ntpData = new byte[48];
            // Sets the first byte of the 48-byte packet as an NTP client request; the reply
            // overwrites the same buffer.
            ntpData[0] = 0x1B;

            var addresses = Dns.GetHostAddresses(host);
            var ipEndPoint = new IPEndPoint(addresses[0], port);
            using (var socket = new Socket(ipEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(ipEndPoint);
                // With a one-second timeout, Receive throws instead of waiting forever, and the
                // catch stores the message.
                socket.ReceiveTimeout = 1000;
                socket.Send(ntpData);
                socket.Receive(ntpData);
            }

            reply = ntpData;
        }
        catch (Exception e)
        {
            error = e.Message;
        }
    }

    private void Update()
    {
        if (error != null)
        {
            Debug.Log("Could not get NTP time: " + error);
            error = null;
        }
        byte[] ntpData = reply;
        if (ntpData != null)
        {
            reply = null;
            // Without a GameSession the reply is cleared and dropped.
            if (GameSession.Instance)
            {
                GameSession.Instance.OnNTPTimeRecieved(ntpData);
            }
        }
    }
}
