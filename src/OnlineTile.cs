/*
 * Makes a board tile a clickable move target whose look is mirrored across the network. The Active
 * setter shows material 1 with the collider on, or material 0 with it off, so inactive tiles get
 * no mouse events. Each mouse handler acts on the server while the grandparent OnlineBoard's
 * Player1 is active, and on the client otherwise. Hovering switches every peer to material 2 and
 * back to 1. A click in the Move phase plays sound 2 and passes this tile to the board's current
 * player through CallMP.
 */
using UnityEngine;

public class OnlineTile : MonoBehaviour
{
	public Material[] tileMaterials = new Material[3];
	bool active;
	public bool Active
	{
		get { return active; }
		set 
		{ 
			active = value;
			// available
			if (active)
			{
				ChangeMaterial(1);
				GetComponent<BoxCollider>().enabled = true;
			}
			//not available
			else
			{
				ChangeMaterial(0);
				GetComponent<BoxCollider>().enabled = false;
			}
		}
	}
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}
	void OnMouseOver()
	{
		if (Active)
		{
			if (transform.parent.parent.GetComponent<OnlineBoard>().Player1.GetComponent<OnlinePlayer>().Active)
			{
				if (Network.isServer)
				{
					if (Input.GetMouseButtonDown(0))
					{
						if (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.Move)
						{
							// Others plus the local call plays the sound once on each peer; the
							// client's RPCMode.All below already includes itself.
							GetComponent<NetworkView>().RPC("PlaySound", RPCMode.Others, 2);
							PlaySound(2);
							Debug.Log("Move Piece");
							transform.parent.parent.GetComponent<OnlineBoard>().GetPlayer().GetComponent<OnlinePlayer>().CallMP(transform);
						}
					}
				}
			}
			else
			{
				if (Network.isClient)
				{
					if (Input.GetMouseButtonDown(0))
					{
						if (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.Move)
						{
							GetComponent<NetworkView>().RPC("PlaySound", RPCMode.All, 2);
							Debug.Log("Move Piece");
							transform.parent.parent.GetComponent<OnlineBoard>().GetPlayer().GetComponent<OnlinePlayer>().CallMP(transform);
						}
					}
				}
			}
		}
	}
	void OnMouseEnter()
	{
		if (Active)
		{
			if (transform.parent.parent.GetComponent<OnlineBoard>().Player1.GetComponent<OnlinePlayer>().Active)
			{
				if (Network.isServer)
				{
					GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.Others, 2);
					ChangeMaterial(2);
				}
			}
			else
			{
				if (Network.isClient)
				{
					GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.All, 2);
				}
			}
		}
	}
	void OnMouseExit()
	{
		if (Active)
		{
			if (transform.parent.parent.GetComponent<OnlineBoard>().Player1.GetComponent<OnlinePlayer>().Active)
			{
				if (Network.isServer)
				{
					GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.Others, 1);
					ChangeMaterial(1);
				}
			}
			else
			{
				if (Network.isClient)
				{
					GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.All, 1);
				}
			}
		}
	}
	[RPC]
	public void ChangeMaterial(int index)
	{
		// The index must lie within tileMaterials; the tile uses 0, 1 and 2.
		GetComponent<Renderer>().material = tileMaterials[index];
	}

	[RPC]
	public void PlaySound(int index)
	{
		SoundScript.Instance.Play(index);
	}
}
