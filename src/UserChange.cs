/*
 * Fills a user-switch list. The headline shows FirstUser, and each child of Content is bound
 * through DropDownUser to one of the other users in UserContainer.Users, with spare children
 * hidden. With one user or none, a Label is shown and every child is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserChange : MonoBehaviour {
		public Transform Content;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void CheckForUserLoad()
	{
			transform.FindChild("Headline").GetComponent<Text>().text = GameManager.Instance.FirstUser.name;
		if(GameManager.Instance.UserContainer.Users.Count > 1)
		{
			transform.FindChild("Label").gameObject.SetActive(false);
			
			int i = 0;
			foreach(Transform child in Content)
			{
						Debug.Log("i: "+i);
					if(i < GameManager.Instance.UserContainer.Users.Count)
					{
						// Skips FirstUser so it is not offered as a switch target. For example,
						// with Users [A, B, C] and FirstUser A, the first child gets B, the second
						// gets C and the rest are hidden.
						if(GameManager.Instance.UserContainer.Users[i] == GameManager.Instance.FirstUser)
						{
							Debug.Log("Main");
							
							i++;
						}
					}
					
				Debug.Log("i: "+i);
				if(i < GameManager.Instance.UserContainer.Users.Count)
				{
					Debug.Log(i+" < "+GameManager.Instance.UserContainer.Users.Count);
						child.gameObject.SetActive(true);
						child.transform.GetComponent<DropDownUser>().SetUser(GameManager.Instance.UserContainer.Users[i].name, GameManager.Instance.UserContainer.Users[i].idTag);
						i++;
				}else
				{
					child.gameObject.SetActive(false);
				}
			}
		}else
		{
			transform.FindChild("Label").gameObject.SetActive(true);
			foreach(Transform child in Content)
			{
				child.gameObject.SetActive(false);
			}
		}
	}
}
