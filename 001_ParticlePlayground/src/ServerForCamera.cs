/*
 * Serves a phone-side camera over TCP. Awake adds a broadcast child and finds targetPlane; Start
 * listens on host:myProt and accepts one client, stored under key 0. Each frame Update drains
 * socket bytes into que and splits them into frames of a 4-byte length, a 4-byte type and a
 * payload. Type 0 payloads are loaded as images into texture, and type 1 payloads are text
 * commands. When the client closes, pauses, fails or stops sending images, the socket is closed,
 * broadcasting resumes and a new accept begins.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System;
using Sockets = System.Net.Sockets;
using System.Net.NetworkInformation;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Text;
using System.IO;


public partial class SGGameManager2 : MonoBehaviour
{

public class ServerForCamera : MonoBehaviour
{

    public GameObject serverBroadcast;
    public GameObject targetPlane;
    public GameObject GameManager;



    private Socket serverSocket;
    private Socket serverRevSocket;
    /// <summary>
    /// Receive buffer of maxSize bytes, reused by every Receive call.
    /// </summary>
    private byte[] result;
    private int nclientId;
    private bool needSend;

    public float ctime;
    public float sendingInterval;
    public RawImage rimg;
    public bool needShowShutterBtn;
    public bool realTimeSending;
    public InputField inputSendingInterval;

    private Texture2D newTexture;
    /// <summary>
    /// Starts as a 1x1 placeholder. LoadImage replaces its contents with each received image, and
    /// SGGameManager2 reads it as the network frame.
    /// </summary>
    public Texture2D texture;

    /// <summary>
    /// Only key 0 is used. Accept adds to it from a callback thread under the lock, and CloseSocket
    /// removes the key before a new accept.
    /// </summary>
    private Dictionary<int, Socket> clients = new Dictionary<int, Sockets.Socket>();
    public int maxSize = 1024;
    public int myProt = 8885;
    public string host = "0.0.0.0";
    /// <summary>
    /// Raw received bytes waiting to be parsed into Msg frames.
    /// </summary>
    public List<byte> que = new List<byte>();

    private bool _init;
    public bool clientConnected;
    /// <summary>
    /// Set by the accept callback off the main thread; Update consumes it and sets clientConnected.
    /// </summary>
    private bool firstClientConnected;
    private bool clientLost;
    /// <summary>
    /// Frame counter for image silence. It resets to -200 on every image and every disconnect, and
    /// times out above 100, i.e. after 301 frames with no pending message (about 5 s at 60 fps).
    /// </summary>
    int time1 = -200;
    private bool getTexture;
    private int checkingTime;

    void Awake()
    {
        serverBroadcast = new GameObject("broadcast");
        serverBroadcast.transform.parent = this.gameObject.transform;
        serverBroadcast.AddComponent<SvrBroadcast>();
        targetPlane = GameObject.Find("targetPlane");
    }

    // Use this for initialization
    void Start()
    {
        initServer();


    }



    public void initServer()
    {
        serverBroadcast.SetActive(true);

        texture = new Texture2D(1, 1);
        result = new byte[maxSize];

        IPAddress ip = IPAddress.Parse(host); // IP地址对象
        // TCP socket
        serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        serverSocket.Bind(new IPEndPoint(ip, myProt));
        // 10 is the backlog of pending connections.
        serverSocket.Listen(10); // 10 表示 max connects

        // The callback runs off the main thread, so it only stores the socket and raises a flag
        // for Update.
        serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
        Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
    }


    void Update()
    {

        if (firstClientConnected)
        {
            firstClientConnected = false;
            // The first reply to a new client is sent as a type 1 command, on the main thread.
            sendAllClient(System.Text.Encoding.Default.GetBytes("ServerAccept"), 1);
            clientConnected = true;
        }

        if (clientConnected)
        {
            checkingTime++;
            tryRecv();

            while (true)
            {
                Msg msg = tryGetMsg();
                if (msg == null)
                {
                    // Counts only while images are requested and the client is not already marked
                    // lost, and only once per frame, since the loop breaks right after.
                    if (getTexture && !clientLost)
                    {
                        time1++;
                        print("time1:   " + time1);
                        if (time1 > 100)
                        {

                            print("disconnect!!!!   " + time1);
                            clientLost = true;
                            time1 = -200;
                            CloseSocket();
                        }
                    }

                    break;
                }


                if (msg.types == 0)
                {
                    time1 = -200;

                    // Each image frame also resets the silence counter, keeping the connection
                    // alive.
                    texture.LoadImage(msg.data);
                }
                else if (msg.types == 1)
                {
                    string order = System.Text.Encoding.Default.GetString(msg.data);
                    print(System.Text.Encoding.Default.GetString(msg.data));
                    switch (order)
                    {
                        case "ClientReady":
                            // Acted on only while broadcasting, so a repeated ClientReady does
                            // nothing. It stops the broadcast, replies, requests images and sets
                            // the shutter button.
                            if (serverBroadcast.activeSelf)
                            {
                                serverBroadcast.SendMessage("StopBroadcast");
                                serverBroadcast.SetActive(false);
                                sendAllClient(System.Text.Encoding.Default.GetBytes("ServerReady"), 1);
                                clientLost = false;
                                GetTextureFromClient();
                                ShowShutterBtn(needShowShutterBtn);
                            }
                            break;
                        case "take photo":
                            break;
                        case "GetTempletImg":
                            print("SendTargetImg!!!!");
                            SendTargetImg();
                            break;
                        case "clientClosed":
                            print("clientClosed!!!!");


                            // Closed without Shutdown; the listener then starts accepting again.
                            serverRevSocket.Close();

                            clients.Remove(0);
                            clientConnected = false;
                            serverBroadcast.SetActive(true);
                            ServerReAccept();
                            break;
                        case "ClientPause":
                            print("ClientPause!!!! ");
                            CloseSocket();
                            clientLost = true;
                            time1 = -200;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    print("error!!!!!");
                }
            }
        }

        if (_init)
        {
        }
    }

    /// <summary>
    /// Sends targetPlane's current texture as a PNG type 0 frame; EncodeToPNG needs a readable
    /// texture.
    /// </summary>
    public void SendTargetImg()
    {
        Texture2D targetTexture = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        print(targetTexture.format);
        sendAllClient(targetTexture.EncodeToPNG(), 0);
    }

    public void GetTextureFromClient()
    {
        getTexture = true;
        sendAllClient(System.Text.Encoding.Default.GetBytes("get texture"), 1);
    }

    public void ShowShutterBtn(bool needShowShutterBtn)
    {
        if (needShowShutterBtn)
        {
            sendAllClient(System.Text.Encoding.Default.GetBytes("show shutter button"), 1);
        }
        else
        {
            sendAllClient(System.Text.Encoding.Default.GetBytes("hide shutter button"), 1);
        }
    }

    public void StopGetTextureFromClient()
    {
        getTexture = false;
        sendAllClient(System.Text.Encoding.Default.GetBytes("stop get texture"), 1);
    }

    /// <summary>
    /// Called from ColorFoundedFunc. It stops the silence timeout and tells the client scanning is
    /// finished.
    /// </summary>
    public void ScanOver()
    {
        getTexture = false;
        sendAllClient(System.Text.Encoding.Default.GetBytes("scan over"), 1);
    }


    void OnGUI()
    {
    }

   
    private void Accept(IAsyncResult iar)
    {
        Socket sktListener = (Socket)iar.AsyncState;

        Socket sktWorker;
        // Closing the listener in OnDestroy completes a pending accept with
        // ObjectDisposedException, which ends the callback quietly.
        try { sktWorker = sktListener.EndAccept(iar); } catch (ObjectDisposedException) { return; }
        if (sktWorker != null)
        {
            lock (clients)
            {
                clients.Add(0, sktWorker);
            }


            Debug.Log("a new client is come.");
            firstClientConnected = true;

            serverRevSocket = clients[0];
        }
    }

    public void ServerReAccept()
    {

        serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
    }
    public void CheckClienStillOn(string str)
    {
        sendAllClient(System.Text.Encoding.Default.GetBytes(str), 1);
    }


    void tryRecv()
    {
        // Reads only what is already available, so the main thread never blocks. Any error marks
        // the client lost and closes the socket.
        while (serverRevSocket.Available > 0)
        {
            try
            {
                int bytesRead = serverRevSocket.Receive(result);

                for (int i = 0; i < bytesRead; i++)
                {
                    que.Add(result[i]);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
                clientLost = true;
                time1 = -200;
                CloseSocket();
                break;
            }
        }
    }

    public Msg tryGetMsg()
    {
        // Needs more than 8 bytes, so an empty-payload frame waits until further bytes arrive.
        // Lengths outside 0..16 MiB close the connection. Example: [05 00 00 00][01 00 00
        // 00]"hello" gives len 5 and type 1, and 13 bytes are removed. BitConverter uses host byte
        // order.
        if (que.Count > 8)
        {
            byte[] b1 = que.GetRange(0, 4).ToArray();
            int len = BitConverter.ToInt32(b1, 0);

            if (len < 0 || len > 16 * 1024 * 1024)
            {
                CloseSocket();
                clientLost = true;
                time1 = -200;
                return null;
            }


            byte[] b2 = que.GetRange(4, 4).ToArray();
            int types = BitConverter.ToInt32(b2, 0);

            if (que.Count >= 8 + len)
            {
                Msg msg = new Msg();
                msg.len = len;
                msg.types = types;
                msg.data = que.GetRange(8, len).ToArray();
                que.RemoveRange(0, 8 + len);
                return msg;
            }
        }
        return null;
    }

    public void sendAllClient(string msg, int bytesType)
    {

        // Iterates over a copy so a removal during sending does not break the loop. This overload
        // encodes as ASCII, while the callers here use Encoding.Default.
        foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
        {
            sendMsg(kvp.Key, System.Text.Encoding.ASCII.GetBytes(msg), bytesType);
        }
    }

    public void sendAllClient(byte[] msg, int bytesType)
    {

        foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
        {
            sendMsg(kvp.Key, msg, bytesType);
        }
    }

    void sendMsg(int cid, byte[] bs, int bytesType)
    {

        Socket sendSocket = clients[cid];
        print("myClientSocket.Connected:  " + sendSocket.Connected + " ,  Available: " + sendSocket.Available);

        try
        {
            // Writes the frame in the same layout tryGetMsg reads: length, type, then payload.
            sendSocket.Send(System.BitConverter.GetBytes(bs.Length), SocketFlags.None);
            sendSocket.Send(System.BitConverter.GetBytes(bytesType), SocketFlags.None);
            sendSocket.Send(bs, SocketFlags.None);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
            // A send error closes the connection only if the socket reports it is no longer
            // connected.
            if (!sendSocket.Connected)
            {
                clientLost = true;
                CloseSocket();
                time1 = -200;
            }

            return;
        }

    }

    public void removeClient(int cid)
    {
        lock (clients)
        {
            clients.Remove(cid);
        }
    }

    /// <summary>
    /// Returns early if no client was ever accepted. It closes the worker, frees key 0, resumes
    /// broadcasting and accepting, and clears que so a half-received frame is not parsed with the
    /// next client's data.
    /// </summary>
    public void CloseSocket()
    {
        print("CloseSocket!!!");
        if (serverRevSocket == null)
        {
            return;
        }
        try
        {
            serverRevSocket.Shutdown(SocketShutdown.Both);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }

        serverRevSocket.Close();


        clients.Remove(0);
        clientConnected = false;
        serverBroadcast.SetActive(true);
        ServerReAccept();

        if (que.Count != 0)
        {
            que.Clear();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            CloseSocket();
        }
        else
        {
            // On resume, a connection accepted during the pause that Update has not yet handled is
            // dropped, and accepting starts again.
            if (firstClientConnected)
            {
                firstClientConnected = false;

                serverRevSocket.Close();

                clients.Remove(0);
                clientConnected = false;
                serverBroadcast.SetActive(true);
                ServerReAccept();
            }
        }

    }



    void OnDestroy()
    {
        print("OnDestroy!!!!!!!!!!");
        serverSocket.Close();
        if (serverRevSocket != null)
        {
            try
            {
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch
            {
            }
            serverRevSocket.Close();
        }
    }

}

/// <summary>
/// One decoded frame: payload length, type (0 image, 1 text command) and payload bytes.
/// </summary>
public class Msg
{
    public int len = 0;
    public int types = 0;
    public byte[] data = null;
}

}
