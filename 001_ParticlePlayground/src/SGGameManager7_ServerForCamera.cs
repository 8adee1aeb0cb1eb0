/*
 * Lets a phone act as the camera. A UDP broadcast advertises this device's IPv4 address and model
 * name on port 9050 every 2 s, while a TCP listener on port 8885 accepts one client at a time.
 * Socket callbacks only set flags; ServerForCamera.Update, on the main thread, completes the
 * handshake, drains incoming bytes into a queue and splits them into frames. Each frame is a
 * 4-byte length, a 4-byte type and the payload: type 0 is an encoded image loaded into texture,
 * which SGGameManager7 reads every frame, and type 1 is a text command. Errors, bad lengths and
 * long silence close the client socket, restart the broadcast and re-arm accept.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine.UI;
using LitJson;


public partial class SGGameManager7 : MonoBehaviour
{
		public class ServerForCamera : MonoBehaviour
		{
				private Socket serverSocket;
				private Socket serverRevSocket;
				/// <summary>
				/// Receive buffer of maxSize bytes, reused by every Receive call.
				/// </summary>
				private byte[] result;
				//clients
				private Dictionary<int, Socket> clients=new Dictionary<int, Socket>();
				private int nclientId;


				public int maxSize = 1024;
				public int myProt = 8885;
				public string host = "0.0.0.0";
				//接收数据队列
				public  List<byte> que = new List<byte>();


				// access
				private bool needSend = false;

				public GameObject serverBroadcast;
				public GameObject targetPlane;
				public GameObject GameManager;

				public float ctime = 0.0f;
				public float sendingInterval;
				public RawImage rimg;
				public bool needShowShutterBtn=false;
				public bool realTimeSending = false;
				public InputField inputSendingInterval;

				Texture2D newTexture;
				/// <summary>
				/// Starts as 1x1 in initServer and is overwritten in place by each received image
				/// through LoadImage, which also resizes it.
				/// </summary>
				public Texture2D texture;
				/// <summary>
				/// Silence counter. It is reset to -200 on every image and incremented on each
				/// Update that finds no message while images are expected; passing 100, which takes
				/// 301 empty frames after a reset, counts as a lost client.
				/// </summary>
				int time1 = -200;

				bool _init = false;

				/// <summary>
				/// Main-thread view of the connection. The accept callback sets only
				/// firstClientConnected, and Update promotes it to this flag.
				/// </summary>
				public bool clientConnected = false;
				private bool firstClientConnected = false;
				/// <summary>
				/// Stops the silence counter once a loss has been handled; cleared on
				/// "ClientReady".
				/// </summary>
				private bool clientLost = false;

				/// <summary>
				/// True while images are requested; only then does silence count toward a
				/// disconnect.
				/// </summary>
				private bool getTexture = false;

				int checkingTime = 0;
		
				/// <summary>
				/// Creates the broadcast child under this object. Because the child is active,
				/// SvrBroadcast.OnEnable starts broadcasting right away.
				/// </summary>
				private void Awake ()
				{
						serverBroadcast = new GameObject ("broadcast");
						serverBroadcast.transform.parent = this.gameObject.transform;
						serverBroadcast.AddComponent<SvrBroadcast> ();

						targetPlane = GameObject.Find ("targetPlane");
			
				}

				// Use this for initialization
				void Start ()
				{
						initServer ();
				}

				public  void initServer ()
				{

						serverBroadcast.SetActive(true);

						// 1x1 placeholder until the first image; SGGameManager7 ignores frames
						// narrower than 160.
						texture = new Texture2D (1, 1);
						result = new byte[maxSize];

						IPAddress ip = IPAddress.Parse (host);

						//定义负责连接的套接字  
						serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						//绑定负责连接的套接字  
						serverSocket.Bind (new IPEndPoint (ip, myProt));
						//启用连接监听队列  
						serverSocket.Listen (10);
						//异步等待客户端的连接  
						serverSocket.BeginAccept (Accept, serverSocket);  
						//输出开启成功  
						Debug.Log (string.Format ("启动监听{0}成功", serverSocket.LocalEndPoint.ToString ()));
				}

				// Update is called once per frame
				void Update ()
				{
						// The first handshake step is done here rather than in Accept, which runs
						// off the main thread.
						if (firstClientConnected) {
								firstClientConnected = false;

								sendAllClient (Encoding.Default.GetBytes ("ServerAccept"), 1);
								clientConnected = true;
						}

						// Drains every complete message this frame; the loop ends at the first
						// null from tryGetMsg.
						if (clientConnected) {

								checkingTime++;
								tryRecv ();
								while (true) {
										Msg msg = tryGetMsg ();
										if (msg == null) {
												if (getTexture&&!clientLost) {
														time1++;
							
														print ("time1:   " + time1);
														if (time1 > 100) {
																print ("disconnect!!!!   " + time1);
																clientLost = true;
																time1 = -200;
							
																CloseSocket();
														}
												}
					
												break;
										}

										// Type 0 carries an encoded image in a format LoadImage
										// accepts, such as PNG or JPG.
										if (msg.types == 0) {

												time1 = -200;

												texture.LoadImage (msg.data);

										} else if (msg.types == 1) {

												string str =Encoding.Default.GetString (msg.data);
					
												print (Encoding.Default.GetString (msg.data));
					
												switch (str) {
												
												// Handled only while the broadcast is active, so a
												// repeat after the handshake is ignored. It stops
												// the broadcast, answers "ServerReady", asks for
												// images and tells the client whether to show its
												// shutter button.
												case "ClientReady":
														if (serverBroadcast.activeSelf) {
																serverBroadcast.SendMessage ("StopBroadcast");
							
																serverBroadcast.SetActive (false);	
							
																sendAllClient (Encoding.Default.GetBytes ("ServerReady"), 1);

																clientLost = false;

																GetTextureFromClient ();

																ShowShutterBtn(needShowShutterBtn);
														}
														break;
							
												case "take photo":

														break;

												case "GetTempletImg":

														print ("SendTargetImg!!!!");
														SendTargetImg ();
														
														break;
										
										
												// The client is leaving: drop its socket and go back
												// to advertising and accepting.
												case "clientClosed":
														print ("clientClosed!!!!");
														serverRevSocket.Close ();
														clients.Remove (0);
														clientConnected = false;

														serverBroadcast.SetActive (true);	
														ServerReAccept ();
						
														break;
												// CloseSocket also restarts the broadcast and the
												// accept; clientLost stops the silence counter until
												// the next "ClientReady".
												case "ClientPause":
														print ("ClientPause!!!! ");
														CloseSocket ();
														clientLost = true;
														time1 = -200;

														break;	
					
										
												default:
														break;
												}
						
										} else {
												print ("error!!!!!");
										}
								}

						}
				}

				/// <summary>
				/// Sends targetPlane's current texture as PNG with type 0; that texture must be a
				/// Texture2D that allows EncodeToPNG.
				/// </summary>
				public void SendTargetImg ()
				{
						Texture2D tempTex = targetPlane.GetComponent<MeshRenderer> ().material.mainTexture as Texture2D;

						print (tempTex.format);

						sendAllClient (tempTex.EncodeToPNG (), 0);
				}



				public void GetTextureFromClient ()
				{
						getTexture = true;

						sendAllClient (Encoding.Default.GetBytes ("get texture"), 1);
				}

				public void ShowShutterBtn (bool needShowShutterBtn)
				{
						if (needShowShutterBtn) {
								sendAllClient(Encoding.Default.GetBytes("show shutter button"),1);
						} else {
								sendAllClient (Encoding.Default.GetBytes ("hide shutter button"), 1);
						}
				}

				

				public void StopGetTextureFromClient()
				{
						getTexture = false;

						sendAllClient (Encoding.Default.GetBytes ("stop get texture"), 1);
				}

				public void ScanOver()
				{
						getTexture = false;

						sendAllClient (Encoding.Default.GetBytes ("scan over"), 1);
				}

				void OnGUI ()
				{

				}
				/// <summary>
				/// Runs on a thread-pool thread. ObjectDisposedException means the listener was
				/// closed, as in OnDestroy, and ends accepting. The client always goes into slot 0,
				/// so that slot must be emptied by CloseSocket, "clientClosed" or the resume
				/// handling before a re-armed accept completes.
				/// </summary>
				private void Accept (IAsyncResult iar)
				{
						Socket t_server = (Socket)iar.AsyncState;
						//完成异步等待  
						Socket t_client;
						try { t_client = t_server.EndAccept (iar); } catch (ObjectDisposedException) { return; }

						if (t_client != null) {
								lock (clients) {
										//存储客户端  
										clients.Add (0, t_client);
								}

								//输出连接成功  
								Debug.Log ("a new client is come.");

								firstClientConnected = true;

								serverRevSocket = clients[0];
						}


				}

				/// <summary>
				/// Arms one more accept. Each completed accept takes exactly one connection, so
				/// this runs after every disconnect.
				/// </summary>
				public  void ServerReAccept ()
				{
						serverSocket.BeginAccept (Accept, serverSocket);
				}

				public void CheckClienStillOn (string str)
				{	
						sendAllClient (Encoding.Default.GetBytes (str), 1);
				}

				/// <summary>
				/// Reads everything available now into que, in chunks of at most maxSize. On
				/// failure it logs the error, marks the client lost and closes the socket.
				/// </summary>
				private void tryRecv ()
				{
						while (serverRevSocket.Available > 0) {
								try
								{
										int len = serverRevSocket.Receive(result);
										for (int i = 0; i < len; i++)
										{
												que.Add(result[i]);
										}
								}catch (Exception ex) {
										Debug.LogException(ex);
										clientLost = true;
										time1 = -200;
										CloseSocket ();

										break;
								}
            
						}


				}

				/// <summary>
				/// Frame layout: 4-byte length, 4-byte type, then that many payload bytes, read
				/// with BitConverter in the machine's byte order. Example: "ClientReady" (11 bytes)
				/// waits until que holds 19 bytes, then removes 8 + 11 bytes and returns a type-1
				/// Msg. A length below 0 or above 16 MiB (16777216) drops the connection; an
				/// incomplete frame stays queued for the next call.
				/// </summary>
				public  Msg tryGetMsg ()
				{

						if (que.Count > 8) {
								byte[] aaa = que.GetRange (0, 4).ToArray ();
								int len1 = BitConverter.ToInt32 (aaa, 0);
								byte[] bbb = que.GetRange (4, 4).ToArray ();
								int types = BitConverter.ToInt32 (bbb, 0);

								if (len1 < 0 || len1 > 16 * 1024 * 1024) {
										CloseSocket ();
										clientLost = true;
										time1 = -200;
										return null;
								}

								if (que.Count >= 8 + len1) {
										Msg revMsg = new Msg ();
										revMsg.len = len1;

										revMsg.types = types;

										revMsg.data = que.GetRange (8, len1).ToArray ();

										que.RemoveRange (0, 8 + len1);
										return revMsg;
								}
						}
						return null;
				}
	
				/// <summary>
				/// Encodes msg as ASCII before framing.
				/// </summary>
				public void sendAllClient (string msg,int bytesType)
				{
						// Iterates a copy, because sendMsg can reach CloseSocket, which removes
						// from clients.
						foreach(var client in new List<KeyValuePair<int, Socket>> (clients)){
								sendMsg (client.Key, Encoding.ASCII.GetBytes (msg),bytesType);
						}	   
				}

				public void sendAllClient (byte[] msg, int bytesType)
				{
						foreach(var client in new List<KeyValuePair<int, Socket>> (clients)){
								sendMsg(client.Key,msg,bytesType);
						}
				}

				/// <summary>
				/// Writes the same framing tryGetMsg reads (length, type, payload) as three Send
				/// calls. A failure that leaves the socket disconnected is treated as a lost
				/// client; a failure while Connected is still true is only logged.
				/// </summary>
				private void sendMsg (int cid, byte[] bs,int bytesType)
				{

						Socket myClientSocket = clients [cid];

						print ("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: " + myClientSocket.Available);

						//数据长度处理  
						try {
								myClientSocket.Send(BitConverter.GetBytes(bs.Length));

								//types 处理 
								myClientSocket.Send (BitConverter.GetBytes (bytesType));

								//真正发送数据包  
								myClientSocket.Send(bs);
						} catch (Exception ex) {
								Debug.LogException (ex);
								if (myClientSocket.Connected == false) {
										clientLost = true;
										CloseSocket ();
										time1 = -200;
								}
						}
				}
				

				public void removeClient (int cid)
				{
						lock(clients){
								//移除异常下线的用户  
								clients.Remove(cid);
						}
				}



				/// <summary>
				/// Shuts down and closes the client socket, empties slot 0, marks the client gone,
				/// re-enables the broadcast so its OnEnable restarts it, and re-arms accept.
				/// Clearing que drops any half-received frame so it cannot be read as the start of
				/// the next connection's data.
				/// </summary>
				public void CloseSocket () {
						print ("CloseSocket!!!");

						if (serverRevSocket == null) 
								return;
			
						try {
								serverRevSocket.Shutdown (SocketShutdown.Both);
						} catch(Exception ex) {
								Debug.LogException(ex);
						}
			
						serverRevSocket.Close ();
						clients.Remove (0);
						clientConnected = false;

						serverBroadcast.SetActive (true);	

						ServerReAccept ();
			
						if(que.Count != 0){
								que.Clear ();
						}
				}

				/// <summary>
				/// Pausing drops the client. On resume, a connection that was accepted but not yet
				/// handled by Update is discarded and accepting restarts, so the client must
				/// connect again.
				/// </summary>
				private void OnApplicationPause (bool pauseStatus)
				{
						if (pauseStatus) {
								CloseSocket ();
								
						} else {
								if (firstClientConnected) {
										firstClientConnected = false;
										serverRevSocket.Close ();
										clients.Remove (0);
										clientConnected = false;
						
										serverBroadcast.SetActive (true);	
										ServerReAccept ();
								}
						}
				}

				/// <summary>
				/// Closing the listener ends any pending accept through the ObjectDisposedException
				/// caught in Accept; shutdown errors on the client socket are ignored.
				/// </summary>
				private void OnDestroy ()
				{
						print ("OnDestroy!!!!!!!!!!");
						serverSocket.Close ();
						if (serverRevSocket != null) {
					

								try {
										serverRevSocket.Shutdown (SocketShutdown.Both);
								} catch {
					
								}

								serverRevSocket.Close ();

						}
				}

		}

		/// <summary>
		/// One parsed frame: len and types come from the header, and data holds the payload bytes.
		/// </summary>
		public class Msg{
				public  int len;
				public int types;
				public byte[] data;
		
				#region 构造函数
				public Msg ()
				{
						len=0;
						types = 0;
						data = null;
				}
				#endregion
		}

		public class SvrBroadcast : MonoBehaviour
		{
				/// <summary>
				/// These static fields are shared by every SvrBroadcast instance.
				/// </summary>
				private static Socket sock;
				private static IPEndPoint iep1;
				private static byte[] data ;
		
				//发送的内容   局域网 IP *DeviceName: 手机型号

				public string host = "0.0.0.0";
				private Thread thread1;

				private Socket serverSocket;

				private bool startBroadcast = false;

				/// <summary>
				/// The target address comes from the PlayerPrefs key "BroadcastAddress" and
				/// defaults to the limited broadcast address, port 9050. The payload is the host's
				/// first non-loopback IPv4 address, then "*DeviceName:*", then the device model. If
				/// no such address exists, nothing is sent and no thread starts; otherwise it sends
				/// once now and a background thread repeats every 2 s.
				/// </summary>
				private void OnEnable ()
				{
					
						sock = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
						iep1 = new IPEndPoint (IPAddress.Parse (PlayerPrefs.GetString ("BroadcastAddress", IPAddress.Broadcast.ToString ())), 9050);
		
						string hostName = Dns.GetHostName ();//本机名
						IPAddress[] addressList = Dns.GetHostAddresses (hostName);//会返回所有地址，包括IPv4和IPv6  
			
						string ip = string.Empty;

						for (int i=0; i<addressList.Length; i++) {
								if(addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i])){
										print (addressList [i].ToString ());
										ip = addressList [i].ToString ();
										break;
								}
						}

						if (ip == string.Empty) {
								return;
						}

						string deviceModel = SystemInfo.deviceModel;

						data = System.Text.Encoding.Default.GetBytes (ip + "*DeviceName:*" + deviceModel);

						sock.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

						sock.SendTo (data, iep1);
			
						startBroadcast = true;

						thread1 = new Thread (new ThreadStart (BroadcastMessage));

						thread1.Start ();
				}


				/// <summary>
				/// Runs on thread1 until startBroadcast is cleared; the loop sees the cleared flag
				/// after its current 2 s sleep at the latest.
				/// </summary>
				private void BroadcastMessage ()
				{
						while (startBroadcast) {
								sock.SendTo (data, iep1);
								Thread.Sleep (2000);
								print ("send!!!!!!");
						}
				}

				/// <summary>
				/// Reached by SendMessage from ServerForCamera on "ClientReady". It clears the loop
				/// flag and closes the socket before the object is deactivated.
				/// </summary>
				private void StopBroadcast ()
				{
						startBroadcast = false;
						sock.Close ();
						print ("StopBroadcast!!!!!!");
				}

				private void Update ()
				{
				}

				private void OnApplicationPause (bool pauseStatus)
				{
				}

				/// <summary>
				/// Aborts the thread if it is still alive, usually asleep between sends, and closes
				/// the socket. Re-enabling the object creates a fresh socket and thread.
				/// </summary>
				private void OnDisable ()
				{
						if (thread1 != null&&thread1.IsAlive) {
								thread1.Abort ();

								sock.Close ();

								print ("OnDisable!!!!!!");
						}
				}
		}
}
