/*
 * Shows a queue of text and image popups in step across peers. StartText routes each message so
 * every peer runs RPCText once. RPCText queues it and shows it at once if nothing is on screen.
 * Update drops the shown message when its time runs out and shows the next, hiding the canvas when
 * the queue empties.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnlineTextScript : MonoBehaviour
{
	float time;
	public float Timer;
	bool running;
	public Sprite[] Images = new Sprite[3];
	/// <summary>
	/// Parallel queues; index 0 is the message on screen.
	/// </summary>
	List<string> textList = new List<string>();
	List<int> ImageList = new List<int>();
	void Start()
	{
		running = false;
	}
	void Update()
	{
		if (Time.realtimeSinceStartup > time)
		{
			if (textList.Count > 0)
			{
				// With Timer 3 and two messages queued at time 10, the first shows until 13 and
				// the second until 16; then the canvas hides.
				textList.RemoveAt(0);
				ImageList.RemoveAt(0);
			}
			if (textList.Count == 0)
			{
				transform.FindChild("Canvas").gameObject.SetActive(false);
				GetComponent<BoxCollider>().enabled = false;
				running = false;
			}
			else
			{
				time = Time.realtimeSinceStartup + Timer;
				SwitchImage(ImageList[0]);
				transform.FindChild("Canvas").FindChild("Text").GetComponent<UnityEngine.UI.Text>().text = textList[0];
			}
		}
	}
	void OnMouseOver()
	{
		if (Input.GetMouseButtonDown(0))
		{
			// A zero deadline makes the next Update skip to the following message.
			time = 0;
		}
	}

	public void StartText(string s, int index)
	{
		if (Network.isServer)
		{
			GetComponent<NetworkView>().RPC("RPCText", RPCMode.Others, new object[] { s, index });
			RPCText(s, index);
		}
		else if (Network.isClient)
		{
			GetComponent<NetworkView>().RPC("RPCText", RPCMode.All, new object[] { s, index });
		}
		if (!Network.isServer && !Network.isClient)
		{
			RPCText(s, index);
		}
	}
	[RPC]
	public void RPCText(string s, int index)
	{
		textList.Add(s);
		ImageList.Add(index);
		if (!running)
		{
			SwitchImage(ImageList[0]);
			time = Time.realtimeSinceStartup + Timer;
			transform.FindChild("Canvas").FindChild("Text").GetComponent<UnityEngine.UI.Text>().text = textList[0];
			transform.FindChild("Canvas").gameObject.SetActive(true);
			GetComponent<BoxCollider>().enabled = true;
			running = true;
		}
	}

	void SwitchImage(int index)
	{
		switch (index)
		{
			case 0:
				transform.FindChild("Canvas").FindChild("Image").GetComponent<UnityEngine.UI.Image>().sprite = Images[0];
				break;
			case 1:
				transform.FindChild("Canvas").FindChild("Image").GetComponent<UnityEngine.UI.Image>().sprite = Images[1];
				break;
			case 2:
				transform.FindChild("Canvas").FindChild("Image").GetComponent<UnityEngine.UI.Image>().sprite = Images[2];
				break;
		}
	}
}
