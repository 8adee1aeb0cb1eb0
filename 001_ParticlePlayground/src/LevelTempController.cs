/*
 * Fetches the signed-in user's works from a web service and shows them in the UI. Start hides
 * every like button, 5-vote badge and prize badge, picks the main page or the photo album from a
 * saved flag, and runs ssfunction if a UserID is stored. ssfunction posts one JSON request and
 * walks the returned rows. For each animal type it reveals that type's button and badges, writes
 * the vote count and saves the work id under ApeID, CoralfishID or BeeID. GetAllWorksInfo reads
 * those ids back and refreshes votes and prizes from a per-work detail endpoint. Outside Start,
 * badges are only ever switched on, never off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

public class LevelTempController : MonoBehaviour {


    

	public GameObject MainPage;
	public GameObject ARStuff;
	public GameObject PhotoAlbum;

	public Text voteLabelApe;
	public Text voteLabelCoralfish;
	public Text voteLabelBee;

	public GameObject prizeApe;
	public GameObject prizeCoralfish;
	public GameObject prizeBee;

	public GameObject countPrizeApe;
	public GameObject countPrizeCoralfish;
	public GameObject countPrizeBee;

	public GameObject zanButtonApe;
	public GameObject zanButtonCoralfish;
	public GameObject zanButtonBee;



	/// <summary>
	/// Both endpoints take a raw UTF-8 JSON body rather than form fields: url returns the user's
	/// list of works, and detailURL returns a single work by id.
	/// </summary>
	private string url = "http://api.parkapp.example/Customer/Opus/All";
	private string detailURL = "http://api.parkapp.example/Activty/Opus/Detaile";
    
	// Use this for initialization
	void Start () {
        ////设置图标消失  

		zanButtonApe.SetActive(false);
		zanButtonCoralfish.SetActive(false);
		zanButtonBee.SetActive(false);

		countPrizeApe.SetActive(false);
		countPrizeCoralfish.SetActive(false);
		countPrizeBee.SetActive(false);

		prizeApe.SetActive(false);
		prizeCoralfish.SetActive(false);
		prizeBee.SetActive(false);





		// Only the exact string "true" opens the album; a missing key or any other value shows the
		// main page instead.
		if (PlayerPrefs.GetString ("PhotoAlbum") == "true") 
        {

			MainPage.SetActive(false);
			PhotoAlbum.SetActive(true);

		}
        else
        {
			MainPage.SetActive(true);
			PhotoAlbum.SetActive(false);
		}

		// StartCoroutine by name can reach the private ssfunction; without a stored UserID no
		// request is made and all buttons and badges stay hidden.
		if (PlayerPrefs.HasKey ("UserID")) {
			StartCoroutine( "ssfunction" );
		}
      

	}

	/// <summary>
	/// Public way to rerun the same fetch; nothing is reset first, so badges shown by an earlier
	/// run stay visible.
	/// </summary>
	public void StartSSfunctoin(){
		if (PlayerPrefs.HasKey("UserID"))
		{
			StartCoroutine( "ssfunction" );
		}
	}

	

	private IEnumerator ssfunction() {

		WWWForm form = new WWWForm();
		// Only the form's headers dictionary is used; the request body is the raw JSON bytes built
		// below.
		Dictionary<string, string> head = form.headers;
		head ["Content-Type"] = "application/json";

		int UserID = PlayerPrefs.GetInt("UserID"); 
		Debug.Log ("user id is : " + UserID);

        // Asks for page 1 with up to 3 rows for this user; with UserID 42 the body is
        // {"page":1,"rows":3,"uid":42}.
        string mystring = "{\"page\":" + 1 + ",\"rows\":" + 3 + ",\"uid\":" + UserID + "}";

        byte[] rawData = System.Text.Encoding.UTF8.GetBytes(mystring);
		Debug.Log (mystring);
		WWW www = new WWW(url, rawData, head); 
		yield return www;


        // On a network or HTTP error only the message is logged, and the UI keeps the state Start
        // gave it.
        if (www.error != null) {
			Debug.Log (www.error);
		} else
		{
			Debug.Log(www.text);


			JsonData jsonvale= JsonMapper.ToObject(www.text);

			int count = jsonvale["data"]["rows"].Count;//获取"data"所有的长度

			Debug.Log("rows is :"+count);
			if (count > 0) {
				
				for (int i = 0; i < count; i ++) {

					// Rows whose typeName is not Ape, Coralfish or Bee are skipped. If two rows
					// share a type, the later row's id and vote label win, while badges turned on
					// by either row stay on.
					if (jsonvale["data"]["rows"][i]["typeName"].ToString() == "Ape") {
						

						//点赞按钮
						zanButtonApe.SetActive(true);

						int votes = (int)jsonvale["data"]["rows"][i]["votes"];
						int opusID = (int)jsonvale["data"]["rows"][i]["id"];
						// Saving the id lets GetAllWorksInfo fetch this work's details later
						// without the list request.
						PlayerPrefs.SetInt("ApeID",opusID);

					
						// Worked example: 7 votes writes "7" and shows the count badge, 3 votes
						// writes "3" only, and 0 votes leaves the label as the scene set it.
						if (votes>0) {
							voteLabelApe.text = votes.ToString();

							if (votes >= 5){
								countPrizeApe.SetActive(true);
							}
						}

						int isPrize = (int)jsonvale["data"]["rows"][i]["isPrize"];

						// Any nonzero isPrize, such as 1, reveals the prize badge.
						if (isPrize != 0) {
							prizeApe.SetActive(true);
						}
							

					} else if (jsonvale["data"]["rows"][i]["typeName"].ToString() == "Coralfish") {
						

						//点赞按钮
						
						zanButtonCoralfish.SetActive(true);

						int votes = (int)jsonvale["data"]["rows"][i]["votes"];
						int opusID = (int)jsonvale["data"]["rows"][i]["id"];
						PlayerPrefs.SetInt("CoralfishID",opusID);

						if (votes>0) {
							voteLabelCoralfish.text = votes.ToString();

							if (votes >= 5){
								countPrizeCoralfish.SetActive(true);
							}
						}

						int isPrize = (int)jsonvale["data"]["rows"][i]["isPrize"];
						if (isPrize != 0) {
							prizeCoralfish.SetActive(true);
						}

					} else if (jsonvale["data"]["rows"][i]["typeName"].ToString() == "Bee") {
						

						//点赞按钮
						zanButtonBee.SetActive(true);

						int votes = (int)jsonvale["data"]["rows"][i]["votes"];
						int opusID = (int)jsonvale["data"]["rows"][i]["id"];
						PlayerPrefs.SetInt("BeeID",opusID);
					
						if (votes>0) {
							voteLabelBee.text = votes.ToString();

							if (votes >= 5){
								countPrizeBee.SetActive(true);
							}
						}

						int isPrize = (int)jsonvale["data"]["rows"][i]["isPrize"];

						if (isPrize != 0) {
							prizeBee.SetActive(true);
						}
							

					}
				}
			}



		} 
	}

	/// <summary>
	/// Refreshes each saved work in turn, one request after another; a missing key skips that
	/// animal and a failed request only logs. Unlike ssfunction, it updates vote labels and prize
	/// badges but never the 5-vote badges or like buttons.
	/// </summary>
	private IEnumerator GetAllWorksInfo(){

		if (PlayerPrefs.HasKey ("UserID")) {

			if(PlayerPrefs.HasKey ("ApeID")){
				WWWForm form = new WWWForm();
				Dictionary<string, string> head = form.headers;
				head ["Content-Type"] = "application/json";

				int ApeID = PlayerPrefs.GetInt("ApeID"); 

				// The body is just the saved id, for example {"id":17}.
				string mystring = "{\"id\":" + ApeID + "}";

				byte[] rawData = System.Text.Encoding.UTF8.GetBytes(mystring);
				Debug.Log (mystring);
				WWW www = new WWW(detailURL, rawData, head); 
				yield return www;

				if (www.error != null) {
					Debug.Log (www.error);
				} else
				{
					Debug.Log("The result is : " + www.text);


					JsonData jsonvale= JsonMapper.ToObject(www.text);

					int votes = (int)jsonvale["data"]["votes"];

					if (votes>0) {
						voteLabelApe.text = votes.ToString();
					}

					int isPrize = (int)jsonvale["data"]["isPrize"];

					if (isPrize != 0) {
						prizeApe.SetActive(true);
					}
				}

			}


			if(PlayerPrefs.HasKey ("CoralfishID")){
				WWWForm form = new WWWForm();
				Dictionary<string, string> head = form.headers;
				head ["Content-Type"] = "application/json";

				int CoralfishID = PlayerPrefs.GetInt("CoralfishID"); 

				string mystring = "{\"id\":" + CoralfishID + "}";

				byte[] rawData = System.Text.Encoding.UTF8.GetBytes(mystring);
				Debug.Log (mystring);
				WWW www = new WWW(detailURL, rawData, head); 
				yield return www;

				if (www.error != null) {
					Debug.Log (www.error);
				} else
				{
					Debug.Log("The result is : " + www.text);


					JsonData jsonvale= JsonMapper.ToObject(www.text);

					int votes = (int)jsonvale["data"]["votes"];

					if (votes>0) {
						voteLabelCoralfish.text = votes.ToString();
					}

					int isPrize = (int)jsonvale["data"]["isPrize"];

					if (isPrize != 0) {
						prizeCoralfish.SetActive(true);
					}
				}

			}


			if(PlayerPrefs.HasKey ("BeeID")){
				WWWForm form = new WWWForm();
				Dictionary<string, string> head = form.headers;
				head ["Content-Type"] = "application/json";

				int votes1 = PlayerPrefs.GetInt("BeeID"); 

				string mystring = "{\"id\":" + votes1 + "}";

				byte[] rawData = System.Text.Encoding.UTF8.GetBytes(mystring);
				Debug.Log (mystring);
				WWW www = new WWW(detailURL, rawData, head); 
				yield return www;

				if (www.error != null) {
					Debug.Log (www.error);
				} else
				{
					Debug.Log("The result is : " + www.text);


					JsonData jsonvale= JsonMapper.ToObject(www.text);

					int votes = (int)jsonvale["data"]["votes"];

					if (votes>0) {
						voteLabelBee.text = votes.ToString();
					}

					int isPrize = (int)jsonvale["data"]["isPrize"];

					if (isPrize != 0) {
						prizeBee.SetActive(true);
					}
				}

			}
		}else{
			// Without a UserID the coroutine yields once and ends without any request.
			yield return 0;
		}
	}





}
