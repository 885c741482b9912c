// Stand-in for the data server: a TCP listener on 127.0.0.1 that sends each line to every client, + "<EOF>".
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Servers
{
    public class DataServer
    {
        private TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public int ClientCount
        {
            get { lock (clients) return clients.Count; }
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Accept(listener);
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
            lock (clients)
            {
                foreach (TcpClient c in clients)
                {
                    // A reset, so that the clients see the server go
                    c.Client.Close(0);
                }
                clients.Clear();
            }
        }

        // What a typed line does
        public void Send(string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "<EOF>");
            lock (clients)
            {
                foreach (TcpClient c in clients.ToArray())
                {
                    try
                    {
                        c.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        Drop(c);
                    }
                }
            }
        }

        private async void Accept(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await l.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Console.WriteLine("Client connected: " + client.Client.RemoteEndPoint);
                lock (clients)
                    clients.Add(client);
                Watch(client);
            }
        }

        // Reads (and ignores) what a client sends, to see it leave
        private async void Watch(TcpClient client)
        {
            byte[] buffer = new byte[1024];
            try
            {
                while (await client.GetStream().ReadAsync(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            catch (Exception)
            {
            }
            lock (clients)
                Drop(client);
        }

        private void Drop(TcpClient client)
        {
            if (clients.Remove(client))
                Console.WriteLine("Client left");
            client.Close();
        }
    }
}
