/*
 * Keeps a TCP connection to a server whose address and port come from config.cfg, which is created
 * with defaults on first run. Incoming bytes are gathered into text, split into messages at each
 * "<EOF>" marker and parsed as JSON. The "name" and "state" fields are passed to Subject.Notify.
 * Socket callbacks run off Unity's main thread, so the notification is queued in
 * ExecuteOnMainThread and run by Update. Any socket or parse error releases the socket and
 * schedules a new connection attempt five seconds later, through the same queue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System;
using UnityEngine;
using SimpleJSON;
using SharpConfig;

public class AsyncClient : MonoBehaviour
{
    [SerializeField] private int _port; //port
    [SerializeField] private string _ipAddress; //IP Address
    /// <summary>
    /// Shared between socket callback threads and the main thread, so every access locks it. Update
    /// empties it each frame.
    /// </summary>
    public static readonly Queue<Action> ExecuteOnMainThread = new Queue<Action>();
    private Socket clientSocket;
    private StateObserver _stateObserver; //The observer that handles information
    public GenericSubject Subject;
    public Configuration cfg = new Configuration();


    /// <summary>
    /// Defaults are written only when the file is missing. The file is then always reloaded, so
    /// values edited on disk take effect.
    /// </summary>
    void Awake()
    {
        // check if the config file already exists, if not create one and save it.
        if (!File.Exists("config.cfg"))
        {
            Debug.Log("Setting up default config");
            SetupCleanCFG();
            SaveConfig();
        }

        this.cfg = Configuration.LoadFromFile("config.cfg");

        _port = this.cfg["Connection"]["Port"].IntValue;
        _ipAddress = this.cfg["Connection"]["IPAddress"].StringValue;
        Subject = new GenericSubject();
        _stateObserver = new StateObserver(this);
    }

    void Start()
    {
        StartClient();
    }

    public void SaveConfig()
    {
        this.cfg.SaveToFile("config.cfg");
    }

    private void SetupCleanCFG()
    {
        this.cfg["Connection"]["IPAddress"].StringValue = "127.0.0.1";
        this.cfg["Connection"]["Port"].IntValue = 2020;
    }

    void Update()
    {
        // The lock is held while the actions run, so a callback trying to enqueue waits until the
        // queue is drained.
        lock (ExecuteOnMainThread)
        {
            while (ExecuteOnMainThread.Count > 0)
            {
                ExecuteOnMainThread.Dequeue()();
            }
        }
    }

    void OnApplicationQuit()
    {
        if (clientSocket != null)
            ReleaseSocket(clientSocket);
    }

    //Connect
    private void StartClient()
    {
        Connect();
    }

    /// <summary>
    /// A bad address makes IPAddress.Parse throw. That goes to HandleException, so the attempt
    /// repeats every five seconds. Each attempt replaces clientSocket.
    /// </summary>
    private void Connect()
    {
        try
        {
            IPAddress ipAddress = IPAddress.Parse(_ipAddress);
            IPEndPoint endpoint = new IPEndPoint(ipAddress, _port);
            clientSocket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            Debug.LogFormat("Connecting to {0}", endpoint);
            clientSocket.BeginConnect(endpoint, new AsyncCallback(ConnectCallback), clientSocket);
        }
        catch (Exception ex)
        {
            HandleException(ex);
        }
    }

    /// <summary>
    /// EndConnect throws when the connection failed, and that failure is routed to HandleException
    /// and a retry.
    /// </summary>
    private void ConnectCallback(IAsyncResult ar)
    {
        try
        {
            Socket client = (Socket)ar.AsyncState;
            client.EndConnect(ar);
            Debug.LogFormat("Socket connected to {0}", client.RemoteEndPoint);

            Receive(client);

        }
        catch (Exception e)
        {
            HandleException(e);
        }
    }

    /// <summary>
    /// The "&lt;EOF&gt;" suffix matches the delimiter ReceiveCallback splits on.
    /// </summary>
    private void Send(Socket client, String data)
    {
        byte[] byteData = System.Text.Encoding.UTF8.GetBytes(data + "<EOF>");
        client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendCallback), client);
    }

    private void SendCallback(IAsyncResult ar)
    {
        try
        {
            Socket client = (Socket)ar.AsyncState;
            client.EndSend(ar);
            Receive(client);
        }
        catch (Exception ex)
        {
            HandleException(ex);
        }
    }
    /// <summary>
    /// Starts a receive chain with its own 1024-byte buffer and text builder. ReceiveCallback keeps
    /// reusing that same state object for later reads.
    /// </summary>
    private void Receive(Socket client)
    {
        try
        {
            StateObject obj = new StateObject();
            obj.workSocket = client;
            client.BeginReceive(obj.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), obj);
        }
        catch (Exception ex)
        {
            HandleException(ex);
        }
    }
    private void ReceiveCallback(IAsyncResult ar)
    {
        try
        {
            String content = string.Empty;

            //Fetch state and handler socket from the async state object
            StateObject stateObject = (StateObject)ar.AsyncState;
            Socket client = stateObject.workSocket;

            //Read response
            int bytesRead = client.EndReceive(ar);
            if (bytesRead > 0)
            {
                //Store buffer in case data is larger
                stateObject.sb.Append(Encoding.UTF8.GetString(stateObject.buffer, 0, bytesRead));
                content = stateObject.sb.ToString();

                if (content.IndexOf("<EOF>", StringComparison.Ordinal) > -1)
                {
                    //Each complete message is handled; what follows the last <EOF> waits for the next read.
                    string[] messages = content.Split(new[] { "<EOF>" }, StringSplitOptions.None);
                    // For received text "a<EOF>b<EOF>c", the split gives ["a", "b", "c"]: "a" and
                    // "b" are processed and "c" stays buffered. If the text ends in "<EOF>", the
                    // last element is empty and the buffer is cleared.
                    stateObject.sb.Clear().Append(messages[messages.Length - 1]);
                    for (int i = 0; i < messages.Length - 1; i++)
                    {
                        content = messages[i];
                        Debug.LogFormat("Response received : {0}", content);

                        //Do something with the data object here and use the MainThread to execute the contents.
                        ProcessContent(content);
                    }
                    client.BeginReceive(stateObject.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), stateObject);

                }
                else
                {
                    client.BeginReceive(stateObject.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), stateObject);
                }
            }
            else
            {
                // Zero bytes means the remote side closed the connection. It is treated like an
                // error so a reconnect is scheduled.
                HandleException(new Exception("Connection closed by the server"));
            }

        }
        catch (Exception ex)
        {
            HandleException(ex);
        }
    }

    /// <summary>
    /// Parsing runs on the socket thread, and only the Notify call is deferred. Here "state" is
    /// kept as JSON text through ToString, while "name" is read as a plain string. A parse failure
    /// is caught in ReceiveCallback and leads to a reconnect.
    /// </summary>
    public void ProcessContent(string content)
    {
        var json = JSON.Parse(content);
        var category = json["name"].Value;
        var message = json["state"].ToString();

        lock (ExecuteOnMainThread)
        {
            ExecuteOnMainThread.Enqueue(() =>
            {
                this.Subject.Notify(category, message);
            });
        }
    }

    /// <summary>
    /// Shutdown throws on a socket that is not connected, so the catch still closes it.
    /// </summary>
    private void ReleaseSocket(Socket socket)
    {
        try
        {
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            socket.Close();
        }
    }

    /// <summary>
    /// StartCoroutine has to run on the main thread, so the reconnect is queued rather than started
    /// here. Because each failure schedules another attempt, retries continue until one succeeds.
    /// </summary>
    private void HandleException(Exception e)
    {
        Debug.LogWarning(e.Message);
        ReleaseSocket(clientSocket);

        lock (ExecuteOnMainThread)
        {
            ExecuteOnMainThread.Enqueue(() =>
            {
                StartCoroutine(Reconnect(5f));
            });
        }
    }

    /// <summary>
    /// Uses real time, so the five-second delay ignores Time.timeScale.
    /// </summary>
    private IEnumerator Reconnect(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        Debug.Log("Trying to reconnect");

        Connect();
    }
}
