/*
 * Runs a tournament login from a UI button. Validate checks that the username and password fields
 * are not blank, Login posts them to the web service, and Update polls that request each frame
 * until it finishes. A reply containing TRUE stores the returned ID and the username in
 * PlayerPrefs and loads the TournamentGame scene. Any other reply is shown in the Message panel
 * and the button is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TournamentLogin : MonoBehaviour {
		public Transform Message;
		/// <summary>
		/// Index 0 is the username field and index 1 the password field.
		/// </summary>
		public InputField[] Inputs = new InputField[2];
		/// <summary>
		/// Set by Validate so that Update starts polling login, and cleared once a reply has
		/// arrived.
		/// </summary>
		bool StartLogin;
		WWW login;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(StartLogin)
		{
			if(login != null)
			{
				if(login.isDone)
				{
					StartLogin = false;
					GetComponent<Button>().interactable = true;
					if(login.text.Contains("TRUE"))
					{
						// Splitting on both markers keeps only the text between them, so a reply
						// of "TRUE - [42]" yields "42" as the first element.
						var collo = login.text.Split(new string[] {"TRUE - [", "]"}, System.StringSplitOptions.RemoveEmptyEntries);
						PlayerPrefs.SetString("TournamentID", collo[0]);
						PlayerPrefs.SetString("Username", Inputs[0].text);
						Debug.Log(collo[0] + " Logged In");
						login = null;
						SceneManager.LoadScene("TournamentGame");
					}else
					{
						StartLogin = false;
						Debug.Log("Wrong Login");
						// A FALSE reply means the credentials were rejected; any other text, such
						// as a server error message, is shown verbatim.
						if(login.text.Contains("FALSE"))
						{
							Message.FindChild("Text").GetComponent<Text>().text = "Invalid Login";
							Message.gameObject.SetActive(true);
							
						}else
						{
							Message.FindChild("Text").GetComponent<Text>().text = login.text;
							Message.gameObject.SetActive(true);
						}
						login = null;
					}
				}
			
			}
		}
	}
	
	public void Validate()
	{
		StartLogin = true;
		GetComponent<Button>().interactable = false;
		Debug.Log("Validate");
		Message.FindChild("Text").GetComponent<Text>().text = string.Empty;
		bool allowed = true;
		// Only empty text or a single space counts as blank, so a run of several spaces passes
		// this check.
		if(Inputs[0].text == string.Empty || Inputs[0].text == " ")
		{
			Debug.Log("Empty Username");
			Message.FindChild("Text").GetComponent<Text>().text +="-Username Can't Be Empty \n";
			Message.gameObject.SetActive(true);
			Inputs[0].text = string.Empty;
			Inputs[0].placeholder.color = Color.red;
		
			allowed = false;
		}
		if(Inputs[1].text == string.Empty|| Inputs[1].text == " ")
		{
			Debug.Log("Empty Password");
			Message.FindChild("Text").GetComponent<Text>().text+="-Password Can't Be Empty \n";
			Message.gameObject.SetActive(true);
			Inputs[1].text = string.Empty;
			Inputs[1].placeholder.color = Color.red;
		
			allowed = false;
		}
		
		if(allowed)
		{
			Login();
		}else
		{	
			// No request was started, so Update will never re-enable the button; it has to be done
			// here.
			GetComponent<Button>().interactable = true;
		}
	}
	
	void Login()
	{
		Debug.Log("Login");
		// The password travels in the body of a POST, not in the URL.
		WWWForm form = new WWWForm();
		form.AddField("password", Inputs[1].text);
		login = new WWW("http://game-service.example/game/webservice.php?cmd=Login&username="+WWW.EscapeURL(Inputs[0].text), form);
	}
}
