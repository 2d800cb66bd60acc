/*
 * Registers a tournament account in two web requests. Validate checks the four fields and then
 * sends a CheckUsername request. Update polls that request, and when the reply contains FALSE (the
 * name is free) it calls Register, which posts the e-mail and password. Update then polls the
 * second request: a success message yields the new ID, which is stored with the username in
 * PlayerPrefs before TournamentGame loads, and any other reply goes to the Message panel. The
 * button stays disabled from Validate until one of these paths ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TournamentRegister : MonoBehaviour {
		public Transform Message;
		/// <summary>
		/// Index 0 is the username, 1 the e-mail, 2 the password and 3 the repeated password.
		/// </summary>
		public InputField[] Inputs = new InputField[4];
		/// <summary>
		/// StartCheck guards polling of check and StartRegister guards polling of WebRegister;
		/// Update reads each request only while its flag is set.
		/// </summary>
		bool StartRegister;
		bool StartCheck;
		WWW WebRegister;
		WWW check;
		// Use this for initialization
		void Start () {
			
		}
		
		// Update is called once per frame
		void Update () {
			if(StartRegister)
			{
				if(WebRegister.isDone)
				{
					StartRegister = false;
					GetComponent<Button>().interactable = true;
					if(WebRegister.text.Contains("New User Created Successfully"))
					{
						// A reply of "New User Created Successfully[id][42]<br>" splits to "42" as
						// the first element.
						var splitted = WebRegister.text.Split(new string[] { "New User Created Successfully[id][", "]<br>"}, System.StringSplitOptions.RemoveEmptyEntries);
						 Debug.Log("REGISTER: " + splitted[0]);
						 PlayerPrefs.SetString("TournamentID", splitted[0]);
						 PlayerPrefs.SetString("Username", Inputs[0].text);
						 Debug.Log(splitted[0] + " Logged In");
						 SceneManager.LoadScene("TournamentGame");
					}else
					{
						StartRegister = false;
						Debug.Log(WebRegister.text);
						Message.FindChild("Text").GetComponent<Text>().text = WebRegister.text;
						Message.gameObject.SetActive(true);
					
					}
				}
			}
			
			if(StartCheck)
			{
				if(check.isDone)
				{
					// FALSE means the name is not taken, so registration goes ahead; TRUE means it
					// is taken, and any other text is appended as it is.
					if(check.text.Contains("FALSE"))
					{
						StartCheck = false;
						Register();
					}else
					{
						StartCheck = false;
						Debug.Log("Username Already In Use");
						Message.FindChild("Text").GetComponent<Text>().text+=check.text.Contains("TRUE") ? "*Sorry Username Is Already In Use \n" : check.text;
						Message.gameObject.SetActive(true);
						GetComponent<Button>().interactable = true;
					}
				}
			}
		}
	
	public void Validate()
	{
		StartCheck = true;
		GetComponent<Button>().interactable = false;
		Debug.Log("Validate");
		Message.FindChild("Text").GetComponent<Text>().text = string.Empty;
		bool allowed = true;
		if(Inputs[0].text == string.Empty|| Inputs[0].text == " ")
		{
			Debug.Log("Empty Username");
			Message.FindChild("Text").GetComponent<Text>().text+="-Username Can't Be Empty \n";
			Message.gameObject.SetActive(true);
			Inputs[0].text = string.Empty;
			Inputs[0].placeholder.color = Color.red;
	
			allowed = false;
		}
		if(Inputs[1].text == string.Empty|| Inputs[1].text == " ")
		{
			Debug.Log("Empty Email");
			Message.FindChild("Text").GetComponent<Text>().text+="-Email Can't Be Empty \n";
			Message.gameObject.SetActive(true);
		
			Inputs[1].text = string.Empty;
			Inputs[1].placeholder.color = Color.red;
	
			allowed = false;
		}
		
		// Runs only when the e-mail is not blank, so a blank field gets one message rather than
		// two; the only format test is whether an "@" is present.
		if(!Inputs[1].text.Contains("@") && Inputs[1].text != string.Empty && Inputs[1].text != " ")
		{
			Debug.Log("Invalid Email");
			Message.FindChild("Text").GetComponent<Text>().text+="*Invalid Email \n";
			Message.gameObject.SetActive(true);
		
			Inputs[1].text = string.Empty;
			Inputs[1].placeholder.color = Color.red;
	
			allowed = false;
		}
		
		if(Inputs[2].text == string.Empty|| Inputs[2].text == " ")
		{
			Debug.Log("Empty Password");
			Message.FindChild("Text").GetComponent<Text>().text+="-Password Can't Be Empty \n";
			Message.gameObject.SetActive(true);
			Inputs[2].text = string.Empty;
			Inputs[2].placeholder.color = Color.red;
		
			allowed = false;
		}
		if(Inputs[3].text == string.Empty|| Inputs[3].text == " ")
		{
			Debug.Log("Empty Repeat");
			Message.FindChild("Text").GetComponent<Text>().text+="*Please Repeat Password \n";
			Inputs[3].text = string.Empty;
			Inputs[3].placeholder.color = Color.red;
	
			allowed = false;
		}
		
		// This runs after the blank checks, so a blank repeat next to a filled password also fails
		// here, which adds a second message and clears both fields.
		if(Inputs[3].text != Inputs[2].text)
		{
			Debug.Log("No Repeat");
			Message.FindChild("Text").GetComponent<Text>().text+="*Password Wasn't Repeated \n";
			Message.gameObject.SetActive(true);
			Inputs[3].text = string.Empty;
			Inputs[3].placeholder.color = Color.red;
	
			Inputs[2].text = string.Empty;
			Inputs[2].placeholder.color = Color.red;
	
			allowed = false;
		}
		
		if(allowed)
		{
			 check = new WWW("http://game-service.example/game/webservice.php?cmd=CheckUsername&username="+WWW.EscapeURL(Inputs[0].text));
		}else
		{
			// Clearing StartCheck keeps Update from polling check, because no request was started
			// on this call.
			StartCheck = false;
			GetComponent<Button>().interactable = true;
		}
	}
	
	void Register()
	{
		// Update runs on the main thread after this method returns, so WebRegister is assigned
		// before it is first read.
		StartRegister = true;
		Debug.Log("Register");
		// The e-mail address and the password travel in the body of a POST, not in the URL.
		WWWForm form = new WWWForm();
		form.AddField("email", Inputs[1].text);
		form.AddField("password", Inputs[2].text);
		WebRegister = new WWW("http://game-service.example/game/webservice.php?cmd=Register&username="+WWW.EscapeURL(Inputs[0].text), form);
	}
}
