/*
 * Announces this device on the local network over UDP broadcast. On enable it finds the first
 * non-loopback IPv4 address and sends that address with the device model to port 9050 once. A
 * background thread then repeats the send every 2 s until the flag is cleared or the component is
 * disabled.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading;

public partial class SGGameManager2 : MonoBehaviour
{

public class SvrBroadcast : MonoBehaviour {
	public string host = "0.0.0.0";
    static Socket sock;
    static IPEndPoint iep1;
    static byte[] data;
    System.Threading.Thread thread1;
    private Socket serverSocket;
    bool startBroadcast = false;

	// Use this for initialization
	void OnEnable () {
        sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        // Sends to the limited broadcast address unless PlayerPrefs holds a saved
        // BroadcastAddress.
        iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
        string hostName = System.Net.Dns.GetHostName();
        IPAddress[] addressList = System.Net.Dns.GetHostAddresses(hostName);

        string localAddress = string.Empty;
        for (int i = 0; i < addressList.Length; i++)
        {
            if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
            {
                print(addressList[i].ToString());
                localAddress = addressList[i].ToString();
                break;
            }
        }

        // Without an IPv4 address nothing is sent and no thread starts.
        if (localAddress == string.Empty)
        {
            return;
        }

        string deviceModel = UnityEngine.SystemInfo.deviceModel;
        // The payload is the address, the literal "*DeviceName:*" separator and the model name, in
        // the platform's default encoding.
        data = Encoding.Default.GetBytes(localAddress + "*DeviceName:*" + deviceModel);
        // Broadcast must be enabled on the socket before SendTo can target a broadcast address.
        sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
        sock.SendTo(data, iep1);
        startBroadcast = true;
        thread1 = new System.Threading.Thread(BroadcastMessage);
        thread1.Start();
    }

    void BroadcastMessage()
    {
        // StopBroadcast clears this flag, so the loop exits after its current sleep.
        while (startBroadcast) {
            sock.SendTo(data, iep1);
            System.Threading.Thread.Sleep(2000);
            print("send!!!!!!");
        }
    }

    void StopBroadcast()
    {
        startBroadcast = false;
        sock.Close();
        print("StopBroadcast!!!!!!");
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnApplicationPause(bool pauseStatus)
    {

    }

    void OnDisable()
    {

        // The socket is closed here only while the thread is still running.
        if (thread1 != null && thread1.IsAlive)
        {
            thread1.Abort();
            sock.Close();
            print("OnDisable!!!!!!");
        }
    }
}

}
