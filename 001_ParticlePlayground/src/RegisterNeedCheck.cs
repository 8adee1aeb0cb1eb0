/*
 * Decides at startup whether to show an activation button by querying a Bmob backend, and
 * separately fetches this device's customer details over HTTP. Start caches the device identifier
 * in PlayerPrefs and hides the button. Unless the app is already marked activated, it runs a chain
 * of asynchronous queries: the platform flag, then the Installed table, then the DeviceInforData
 * lookup. The steps pass state through the deviceUID field and the PlayerPrefs keys "needRegister"
 * and "actived".
 */
using System.Collections;
using System.Collections.Generic;
using cn.bmob.api;
using cn.bmob.http;
using cn.bmob.response;
using cn.bmob.io;
using cn.bmob.tools;
using cn.bmob.exception;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class RegisterNeedCheck : MonoBehaviour

{
	private BmobUnity Bmob;
	public GameObject activeButton;
	private string installedTableName = "Installed";
	private string deviceInforDataTableName="DeviceInforData";
	private string userDataCollectURL="http://api.gamehub.example/Customer/Customer/ImeiDetails?imei=";
	private string needRegisterName="NeedRegister";
	private string deviceUID;
	private int    countOfUID;
	void Start () 
	{
		GetDeviceUID ();
		PlayerPrefs.SetString ("DeviceUID", deviceUID);
		ActiveButtonShow (false);
		// GetInt yields 0 for a missing key, so a first launch always runs the query chain. Once
		// CheckDeviceActivedOrNot stores 1, later launches skip every Bmob query.
		int AppActived = PlayerPrefs.GetInt ("actived");
		Debug.Log ("the active from unity is :" + AppActived);
		if (AppActived != 1) {
			BmobDebug.Register (print);
			// The Bmob component is assigned only in this branch, so every query method below
			// depends on this branch having run first.
			Bmob = this.gameObject.GetComponent<BmobUnity>();
			//A:Check whether the platform require to activate the devices
			//B:Check whether the device has been activated
			NeedRegisterCheck();
		}
		// Started outside the activation check, so the HTTP lookup runs on every launch.
		StartCoroutine ("CollectData");


	}
	void ActiveButtonShow(bool trigger)
	{
		if (activeButton != null) 
		{
			activeButton.SetActive (trigger);
		}
	}
	void GetDeviceUID()
	{
		deviceUID = SystemInfo.deviceUniqueIdentifier;
	}
	void NeedRegisterCheck()
	{
		BmobQuery query = new BmobQuery();
		query.WhereEqualTo("needRegister","true");
		query.Count();

		Bmob.Find<NeedRegister> (needRegisterName, query, delegate(QueryCallbackData<NeedRegister> resp, BmobException exception) 
			{
				if(exception!=null)
					return;
				List<NeedRegister> datas = resp.results;
				// Any row whose needRegister column equals "true" stores 1, otherwise 0. Both
				// branches continue to CheckDeviceID, so the flag only decides later whether the
				// button may appear. On an exception the chain stops and no flag is written.
				countOfUID = datas.Count;
				if(countOfUID!=0)
				{
					PlayerPrefs.SetInt("needRegister",1);
					CheckDeviceID();
				}
				else
				{
					PlayerPrefs.SetInt("needRegister",0);
					ActiveButtonShow(false);
					CheckDeviceID();

				}
			}
		);
	}
	
	void CheckDeviceID()
	{
		if(deviceUID==null)
		{
			GetDeviceUID();
		}
		
		// This local shadows the countOfUID field, so the field keeps the value set in
		// NeedRegisterCheck.
		int  countOfUID=0;
		BmobQuery query = new BmobQuery();
		Debug.Log(deviceUID);
		query.WhereEqualTo("uid",deviceUID);
		Bmob.Find<Installed> (installedTableName, query, delegate(QueryCallbackData<Installed> resp, BmobException exception) 
			{
				if(exception!=null)
				return;
				List<Installed> datas = resp.results;
				countOfUID = datas.Count;
				// A device that is not yet recorded is only added to Installed. The activation
				// lookup is skipped for it until a later launch.
				if(countOfUID!=0)
				{
					//This device has been recorded
					CheckDeviceActivedOrNot();
				}
				else
				{
					//This device has never been recorded
					AddDeviceInfor();
				}
			}
			);	
	}
	
	void CheckDeviceActivedOrNot()
	{
		BmobQuery query=new BmobQuery(); 
		query.WhereEqualTo("uniqueIdentifierID",deviceUID);
		Bmob.Find<DeviceInforData>(deviceInforDataTableName,query,delegate(QueryCallbackData<DeviceInforData> resp,BmobException exception)
		   {
			if(exception!=null) return;
			List<DeviceInforData> datas=resp.results;
			int count=datas.Count;
			//if query the UID, and this device has been activated
			if(count != 0 )
			{
				ActiveButtonShow(false);		
				PlayerPrefs.SetInt("actived",1);
						
				}
				else
				{
				// With no DeviceInforData row, the button appears only when NeedRegisterCheck
				// stored 1. A failed or missing flag reads as 0 and keeps the button hidden.
				if(PlayerPrefs.GetInt("needRegister")==1)
				{
					ActiveButtonShow(true);	
				}
			}
				

		}
		);
	}





	
	/// <summary>
	/// Maps the NeedRegister table. readFields and write copy its one string column on top of the
	/// base BmobTable fields.
	/// </summary>
	public class NeedRegister:BmobTable
	{	
		public NeedRegister () {}
		public string needRegister{get;set;}
		public override void readFields (BmobInput input)
		{
			base.readFields (input);
			this.needRegister = input.getString ("needRegister");
		}
		
		public override void write (BmobOutput output, bool all)   
		{
			base.write (output, all);
			output.Put ("needRegister", needRegister);
		}
	}
	
	public class Installed:BmobTable
	{				
		public Installed () {}
		public string uid{get;set;}
		
		public override void readFields (BmobInput input)
		{
			base.readFields (input);
			this.uid = input.getString ("uid");
		}
		
		public override void write (BmobOutput output, bool all)   
		{
			base.write (output, all);
			output.Put ("uid", uid);
		}
	}
	
	public class DeviceInforData:BmobTable
	{
		
		public DeviceInforData() {}
		
		public string uniqueIdentifierID {get;set;}
		
		public override void readFields(BmobInput input)
		{
			base.readFields(input);
			this.uniqueIdentifierID = input.getString("uniqueIdentifierID");
		}
		
		public override void write(BmobOutput output, bool all)
		{
			base.write(output, all);
			output.Put ("uniqueIdentifierID", uniqueIdentifierID);
		}
	}




	void AddDeviceInfor ()
	{
		if(deviceUID==null)
		{
			GetDeviceUID();
		}	
		Installed installed=new Installed();
		installed.uid=deviceUID;
		// The create result is not used, and errors end the callback without any retry.
		Bmob.Create(installedTableName,installed,delegate(CreateCallbackData resp,BmobException exception)
		    {
		    	if(exception!=null) return;
			
		    }
		    );
		
	}		 
	IEnumerator CollectData()
	{
		if(deviceUID==null)
		{
			GetDeviceUID();
		}
		// The identifier is appended as the imei query value without any encoding.
		string newURL = userDataCollectURL + deviceUID;
		WWW www = new WWW (newURL);
		yield return www;
		JsonData jd = JsonMapper.ToObject (www.text);
		Debug.Log (www.text);
		Debug.Log (jd ["success"]);
		// Compares against "True", the text that LitJson gives for a boolean true. Only on success
		// are the phone number, id and user name copied into PlayerPrefs, along with the register
		// marker.
		if (jd ["success"].ToString () == "True") {
			string phone_Num = (string)jd ["data"] ["phoneNumber"];
			int user_ID = (int)jd ["data"] ["id"];
			string user_Name = (string)jd ["data"] ["userName"];
			PlayerPrefs.SetString ("phoneNum", phone_Num);
			PlayerPrefs.SetInt ("UserID", user_ID);
			PlayerPrefs.SetString ("UserName", user_Name);
			PlayerPrefs.SetString ("register", "enactive");
			Debug.Log ("Phone number is : " + phone_Num + "  userid is : " + user_ID + "   Username is : " + user_Name);

		}
	}
	
}
