/*
 * Holds the board's 10x7 tiles, found by their child names at start. Each tile gets the three
 * shared materials and starts inactive. resetGrid clears every tile's Active flag on both peers,
 * sent only by the peer that owns the active player.
 */
using UnityEngine;

public class OnlineGrid : MonoBehaviour {


	/// <summary>
	/// Indexed [x,y], with x from 0 to 9 and y from 0 to 6, matching child names like "3x5".
	/// </summary>
	public Transform[,] VisualGride = new Transform[10,7];
	public Material[] TileMaterials = new Material[3];

	void Start () {
	
		for(int x=0;x<10;x++)
		{
			for(int y=0;y<7;y++)
			{
				VisualGride[x,y] = transform.FindChild(x + "x" + y);
			}
		}

		foreach(Transform T in VisualGride)
		{
			T.GetComponent<OnlineTile>().tileMaterials[0] = TileMaterials[0];
			T.GetComponent<OnlineTile>().tileMaterials[1] = TileMaterials[1];
			T.GetComponent<OnlineTile>().tileMaterials[2] = TileMaterials[2];
			T.GetComponent<OnlineTile>().Active = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	/// Sends the reset only from the server when Player1 is active, and only from the client
	/// otherwise, so each peer clears once.
	/// </summary>
	public void resetGrid()
	{
		if(transform.parent.GetComponent<OnlineBoard>().Player1.GetComponent<OnlinePlayer>().Active)
		{
			if(Network.isServer)
			{
				GetComponent<NetworkView>().RPC("RPCresetGrid",RPCMode.Others);

				RPCresetGrid();
			}

		}else
		{
			if(Network.isClient)
			{
				GetComponent<NetworkView>().RPC("RPCresetGrid",RPCMode.All);
			}
		}
	}
	[RPC]
	public void RPCresetGrid()
	{
		foreach(Transform T in VisualGride)
		{
			T.GetComponent<OnlineTile>().Active = false;
		}
	}
}
