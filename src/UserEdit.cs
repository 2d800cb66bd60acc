/*
 * Fills a user-edit list. The first child of Content always shows the main user and loses its
 * delete button. Later children take the remaining users from UserContainer.Users in order,
 * skipping the main user, and any children left over are hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserEdit : MonoBehaviour {
	public Transform Content;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void CheckForUserLoad()
	{
			
			int i = 0;
			for(int j = 0; j < Content.childCount; j++)
			{
				Content.transform.GetChild(j).gameObject.SetActive(true);
				if(j == 0)
				{
					Content.transform.GetChild(j).GetComponent<DropDownUser>().SetUser(GameManager.Instance.UserContainer.GetMainUser().name, GameManager.Instance.UserContainer.GetMainUser().idTag);
					if( Content.transform.GetChild(j).FindChild("Delete_btn"))
					{
						// The main user's row keeps no delete button; Destroy takes effect at the
						// end of the frame.
						Destroy( Content.transform.GetChild(j).FindChild("Delete_btn").gameObject);
					}
				}else
				{
					if(i < GameManager.Instance.UserContainer.Users.Count)
					{
						if(GameManager.Instance.UserContainer.Users[i] == GameManager.Instance.UserContainer.GetMainUser())
						{
							i++;
						}
					}
					
					// For example, with Users [M, A] and main user M, child 1 skips M and shows A,
					// and child 2 finds i past the end and is hidden.
					if(i < GameManager.Instance.UserContainer.Users.Count)
					{
						Content.transform.GetChild(j).GetComponent<DropDownUser>().SetUser(GameManager.Instance.UserContainer.Users[i].name, GameManager.Instance.UserContainer.Users[i].idTag);
						i++;
					}else
					{
						Content.transform.GetChild(j).gameObject.SetActive(false);
					}
				}
				Debug.Log(Content.transform.GetChild(j).transform.localPosition.y);
			}
		
	}
}
