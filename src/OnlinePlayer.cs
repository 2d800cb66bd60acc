/*
 * Holds one side's pieces in an online board game and drives that side's turn on each peer.
 * Activation resets the grid and marks the movable pieces. ActivatePlaceables lights target tiles
 * and gathers adjacent enemy pieces. MovePiece moves the selected Target. Update then sees the
 * TakeOverBegin phase and runs CheckForTakeovers, which either captures a piece, asks for a
 * choice, or ends the turn through CheckForWin. State shared with the parent OnlineBoard includes
 * its CurrentGamePhase and the grid tiles' Active flags. Networked actions follow one pattern: the
 * server sends an RPC to Others and runs it itself, while a client sends to All, so each peer runs
 * the RPC once.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnlinePlayer : MonoBehaviour {
	/// <summary>
	/// Set true only by RPCActivation and false by RPCDeactivation. Update does nothing while it is
	/// false.
	/// </summary>
	public bool Active;
	public bool Initialized;
	/// <summary>
	/// Decides which peer may send RPCDeactivation and RPCTakeOverPiece. The RPC goes out only when
	/// this flag matches the peer's role: true on the server, or false on a client.
	/// </summary>
	public bool IsServerPlayer;

	public string myName;
	public string TournamentID;
	/// <summary>
	/// Applied through SetUpSkin to every owned piece, and to each piece captured later.
	/// </summary>
	public int SkinIndex;

	/// <summary>
	/// Pieces this player owns, each expected to carry an OnlineGamePiece and to be a child of this
	/// object. Captures append to this list and remove from the enemy's list, so list order differs
	/// once pieces change hands.
	/// </summary>
	public List<Transform> Pieces = new List<Transform>();
	/// <summary>
	/// Enemy pieces found next to a placing piece by CheckForGrows. It is cleared on activation and
	/// deactivation and is the only candidate pool CheckForTakeovers looks at.
	/// </summary>
	public List<Transform> Attackables = new List<Transform>();
	public List<Transform> DragonChildrenPieces = new List<Transform>();
	/// <summary>
	/// The currently selected piece. Activation and deactivation deselect and null it, and
	/// MovePiece returns early while it is null.
	/// </summary>
	public Transform Target;

	void Start () {
	}

	/// <summary>
	/// Runs every frame but acts only while active and only in TakeOverBegin. The phase is advanced
	/// to TakeOver before the check, so CheckForTakeovers runs once per move instead of on every
	/// later frame. The player must sit directly under the OnlineBoard, because transform.parent is
	/// read here and throughout the class.
	/// </summary>
	void Update () {
		if (Active)
		if (transform.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.TakeOverBegin) {
			transform.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.TakeOver;
			CheckForTakeovers(Target);
		}
	}

	public void SetupPieces() {
		Debug.Log("SetupPieces");
		foreach (Transform item in Pieces) {
			item.GetComponent<OnlineGamePiece>().SetUpSkin(SkinIndex);
		}
	}

	/// <summary>
	/// Skins the pieces locally first, then spreads identity and skin to all peers. In tournament
	/// mode it sends the stored username and tournament id; otherwise it sends the FirstUser name.
	/// The server sends to Others and calls the RPC directly. A client sends to All, which already
	/// includes itself.
	/// </summary>
	public void InitPlayer () {
		Debug.Log ("InitPlayer");
		SetupPieces ();
		if (Network.isServer) {
			if (transform.parent.GetComponent<OnlineBoard>().TournamentMode) {
				GetComponent<NetworkView>().RPC("RPCinitTournament", RPCMode.Others, PlayerPrefs.GetString("Username"),PlayerPrefs.GetString("TournamentID"), GameManager.Instance.FirstUser.skin);
				RPCinitTournament (PlayerPrefs.GetString("Username"),PlayerPrefs.GetString("TournamentID"), GameManager.Instance.FirstUser.skin);
			}
			else {
				GetComponent<NetworkView>().RPC("RPCinit", RPCMode.Others, GameManager.Instance.FirstUser.name, GameManager.Instance.FirstUser.skin);
				RPCinit(GameManager.Instance.FirstUser.name, GameManager.Instance.FirstUser.skin);
			}
		}
		else if (Network.isClient) {
			if (transform.parent.GetComponent<OnlineBoard>().TournamentMode) {
				GetComponent<NetworkView>().RPC("RPCinitTournament", RPCMode.All, PlayerPrefs.GetString("Username"), PlayerPrefs.GetString("TournamentID"), GameManager.Instance.FirstUser.skin);
			}
			else {
				GetComponent<NetworkView>().RPC("RPCinit", RPCMode.All, GameManager.Instance.FirstUser.name, GameManager.Instance.FirstUser.skin);
			}
		}
	}

	[RPC]
	public void RPCinit(string name, int skin) {
		Debug.Log ("RPC Init");
		myName = name;
		SkinIndex = skin;
		Initialized = true;
		foreach (Transform item in Pieces) {
			item.GetComponent<OnlineGamePiece>().SetUpSkin(SkinIndex);
		}
	}

	[RPC]
	public void RPCinitTournament(string name, string id, int skin) {
		Debug.Log ("RPC Init Tournament");
		myName = name;
		TournamentID = id;
		SkinIndex = skin;
		Initialized = true;
		foreach (Transform item in Pieces) {
			item.GetComponent<OnlineGamePiece>().SetUpSkin(SkinIndex);
		}
	}


	/// <summary>
	/// Runs the activation only on this peer; no RPC is sent from here.
	/// </summary>
	public void Activate() {
		RPCActivation ();
	}

	[RPC]
	public void RPCActivation() {
		// The grid is reset first so that tiles lit during the previous turn are no longer
		// selectable.
		transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().resetGrid();

		Debug.Log("Player: activate");
		if (Target != null) {
			Target.GetComponent<OnlineGamePiece> ().Selected = false;
			Target = null;
		}
		// Per-turn lists are emptied before pieces are re-evaluated, so nothing carries over from
		// an earlier turn.
		Active = true;
		DragonChildrenPieces.Clear ();
		Attackables.Clear ();
		// Every piece starts inactive and re-decides its Dragon state before ActivateMoveables
		// marks which ones may move.
		foreach (Transform p in Pieces) {
			p.GetComponent<OnlineGamePiece>().Active = false;
			p.GetComponent<OnlineGamePiece>().DecideDragon();

		}

		// StartGame lasts only until ActivateMoveables, which sets ChoosePiece at its end.
		transform.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.StartGame;
		Debug.Log("Game Phase: Start Turn");
		ActivateMoveables ();
	}

	/// <summary>
	/// Uses the same role gating as TakeOverPiece. If the flag does not match the peer's role,
	/// nothing happens on any peer.
	/// </summary>
	public void Deactivate() {
		if (IsServerPlayer) {
			if (Network.isServer) {
				GetComponent<NetworkView>().RPC("RPCDeactivation", RPCMode.Others);
				RPCDeactivation();
			}
		}
		else if (Network.isClient) {
			GetComponent<NetworkView>().RPC("RPCDeactivation", RPCMode.All);
		}
	}

	[RPC]
	public void  RPCDeactivation() {
		// Unlike activation, this also clears each piece's Dragon list but leaves
		// DragonChildrenPieces as it is.
		transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().resetGrid();

		Debug.Log("player: deactivate");
		if (Target != null) {
			Target.GetComponent<OnlineGamePiece> ().Selected = false;
			Target = null;
		}
		Active = false;
		Attackables.Clear ();
		foreach (Transform p in Pieces) {
			p.GetComponent<OnlineGamePiece>().Active = false;
			p.GetComponent<OnlineGamePiece> ().Dragon.Clear ();
		}
	}

	/// <summary>
	/// Target must already be set, because both branches dereference it. A Target listed in
	/// DragonChildrenPieces places around itself only. Otherwise each active EndPiece other than
	/// Target lights its surrounding tiles and collects enemies through CheckForGrows.
	/// DeactivateOrccupiedTiles runs after each lighting step, so occupied tiles lit by that step
	/// are switched back off.
	/// </summary>
	public void ActivatePlaceables() {
		Debug.Log("Activate Placeable Tiles");
		if(DragonChildrenPieces.Contains(Target)) {
			ActivateSurroundingTiles(Target);
			transform.parent.GetComponent<OnlineBoard>().DeactivateOrccupiedTiles();
		}
		else {
			foreach(Transform p in Target.GetComponent<OnlineGamePiece>().EndPiece) {
				if (p.GetComponent<OnlineGamePiece>().Active && p != Target) {
					ActivateSurroundingTiles(p);
					CheckForGrows(p);
					transform.parent.GetComponent<OnlineBoard>().DeactivateOrccupiedTiles();
				}
			}
		}
	}

	/// <summary>
	/// Lights the 3x3 block centred on the piece, including its own tile, clipped to x 0..9 and y
	/// 0..6. Example: a piece at (0,6) gives x 0..1 and y 5..6, so four tiles are lit.
	/// </summary>
	private void ActivateSurroundingTiles(Transform p) {
		for (int x = (int)p.GetComponent<OnlineGamePiece>().myPosition.x -1; x <= (int)p.GetComponent<OnlineGamePiece>().myPosition.x +1; x++) {
			if (x>=0 && x <= 9) {
				for (int y = (int)p.GetComponent<OnlineGamePiece>().myPosition.y -1; y <= (int)p.GetComponent<OnlineGamePiece>().myPosition.y +1; y++) {
					if (y>=0 && y <= 6) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[x,y].GetComponent<OnlineTile>().Active = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Every piece runs CheckForDragonChild before any piece runs CheckForMoveAble, so the move
	/// checks see all dragon-child results. Pieces whose Dragon list holds exactly one entry skip
	/// the move check.
	/// </summary>
	public void ActivateMoveables() {
		Debug.Log ("ActivateMoveables");
		foreach (Transform p in Pieces) {
			p.GetComponent<OnlineGamePiece>().CheckForDragonChild();

		}
		for (int i = 0; i < Pieces.Count; i++) {
			if(Pieces[i].GetComponent<OnlineGamePiece>().Dragon.Count != 1) {
				Pieces[i].GetComponent<OnlineGamePiece>().CheckForMoveAble();
			}
		}
		Debug.Log ("Game Phase: Choose Piece");
		transform.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.ChoosePiece;
	}


	/// <summary>
	/// For each enemy piece orthogonally next to p, this lights that enemy's in-bounds orthogonal
	/// neighbour tiles and records the enemy once in Attackables. The four blocks test left, right,
	/// up and down of p. One enemy can match at most one block, since the four positions differ.
	/// Example: p at (3,2) with an enemy at (4,2) matches the right block and lights (5,2), (3,2),
	/// (4,3) and (4,1); (3,2) is p's own tile, which the caller's DeactivateOrccupiedTiles turns
	/// off again.
	/// </summary>
	private void CheckForGrows(Transform p) {
		foreach(Transform e in transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces) {
			// The edge guard on p is only an early skip. Writes into the grid are bounded by the
			// enemy's own edge tests against x 0..9 and y 0..6.
			if (p.GetComponent<OnlineGamePiece>().myPosition.x != 0) {
				if (p.GetComponent<OnlineGamePiece>().myPosition.x - 1 == e.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y == e.GetComponent<OnlineGamePiece>().myPosition.y) {
					if (e.GetComponent<OnlineGamePiece>().myPosition.x != 9) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x + 1, (int)e.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.x != 0) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x - 1, (int)e.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.y != 6) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x, (int)e.GetComponent<OnlineGamePiece>().myPosition.y + 1].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.y != 0) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x, (int)e.GetComponent<OnlineGamePiece>().myPosition.y - 1].GetComponent<OnlineTile>().Active = true;	
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
				}
			}
			
			if (p.GetComponent<OnlineGamePiece>().myPosition.x != 9) {
				if (p.GetComponent<OnlineGamePiece>().myPosition.x + 1 == e.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y ==  e.GetComponent<OnlineGamePiece>().myPosition.y) {
					if (e.GetComponent<OnlineGamePiece>().myPosition.x != 9 ) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x + 1, (int)e.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.x != 0) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x - 1, (int)e.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.y != 6) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x, (int)e.GetComponent<OnlineGamePiece>().myPosition.y + 1].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.y != 0) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x, (int)e.GetComponent<OnlineGamePiece>().myPosition.y - 1].GetComponent<OnlineTile>().Active = true;	
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
				}
			}
			
			if (p.GetComponent<OnlineGamePiece>().myPosition.y != 0) {
				if (p.GetComponent<OnlineGamePiece>().myPosition.x == e.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y - 1 == e.GetComponent<OnlineGamePiece>().myPosition.y) {
					if (e.GetComponent<OnlineGamePiece>().myPosition.x != 9) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x + 1, (int)e.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.x != 0) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x - 1, (int)e.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.y != 6) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x, (int)e.GetComponent<OnlineGamePiece>().myPosition.y + 1].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.y != 0) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x, (int)e.GetComponent<OnlineGamePiece>().myPosition.y - 1].GetComponent<OnlineTile>().Active = true;	
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
				}
			}
			
			if (p.GetComponent<OnlineGamePiece>().myPosition.y != 6) {
				if (p.GetComponent<OnlineGamePiece>().myPosition.x == e.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y + 1 == e.GetComponent<OnlineGamePiece>().myPosition.y) {
					if (e.GetComponent<OnlineGamePiece>().myPosition.x != 9) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x + 1, (int)e.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.x != 0) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x - 1, (int)e.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.y != 6) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x, (int)e.GetComponent<OnlineGamePiece>().myPosition.y + 1].GetComponent<OnlineTile>().Active = true;
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
					if (e.GetComponent<OnlineGamePiece>().myPosition.y != 0) {
						transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)e.GetComponent<OnlineGamePiece>().myPosition.x, (int)e.GetComponent<OnlineGamePiece>().myPosition.y - 1].GetComponent<OnlineTile>().Active = true;	
						if (!Attackables.Contains(e)) {
							Attackables.Add(e);
						}
					}
				}
			}
		}
	}

	//Count other pieces around position
	private int CheckPieceForTouches(Transform p) {
		// Counts this player's pieces in the eight cells around p, skipping p itself. It then
		// subtracts one for each diagonal cell that sits next to an occupied orthogonal cell on
		// the same side. Example: pieces right and up-right start at 2, then WR with WUR takes it
		// to 1. A full ring of eight ends at 0.
		Debug.Log("CheckPieceForTouches: ");
		int temp = 0;
		bool WL = false;
		bool WUL = false;
		bool WDL = false;
		bool WR = false;
		bool WDR = false;
		bool WUR = false;
		bool WU = false;
		bool WD = false;
		foreach (Transform o in Pieces) {
			if (o != p) {
				if (p.GetComponent<OnlineGamePiece>().myPosition.x - 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y == o.GetComponent<OnlineGamePiece>().myPosition.y)
				{temp ++; WL=true;}
				if (p.GetComponent<OnlineGamePiece>().myPosition.x + 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y == o.GetComponent<OnlineGamePiece>().myPosition.y)
				{temp ++; WR=true;}
				
				if (p.GetComponent<OnlineGamePiece>().myPosition.x - 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y - 1 == o.GetComponent<OnlineGamePiece>().myPosition.y)
				{temp ++; WUL=true;}
				if (p.GetComponent<OnlineGamePiece>().myPosition.x - 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y + 1 == o.GetComponent<OnlineGamePiece>().myPosition.y)
				{temp ++; WDL=true;}
				
				if (p.GetComponent<OnlineGamePiece>().myPosition.x + 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y - 1 == o.GetComponent<OnlineGamePiece>().myPosition.y)
				{temp ++; WUR=true;}
				if (p.GetComponent<OnlineGamePiece>().myPosition.x + 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y + 1 == o.GetComponent<OnlineGamePiece>().myPosition.y)
				{temp ++; WDR=true;}
				
				if (p.GetComponent<OnlineGamePiece>().myPosition.x == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y - 1 == o.GetComponent<OnlineGamePiece>().myPosition.y)
				{temp ++; WU=true;}
				if (p.GetComponent<OnlineGamePiece>().myPosition.x == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y + 1 == o.GetComponent<OnlineGamePiece>().myPosition.y)
				{temp ++; WD=true;}
			}
		}
		if (WR && WUR) temp--;
		if (WR && WDR) temp--;
		if (WL && WUL) temp--;
		if (WL && WDL) temp--;
		if (WD && WDR) temp--;
		if (WD && WDL) temp--;
		if (WU && WUR) temp--;
		if (WU && WUL) temp--;
		Debug.Log("- " + temp);
		return temp;
	}

	//Check if position has other peieces left and right  or up and down of it
	private int CheckPieceForTouchesVH(Transform p) {
		// Counts this player's pieces directly left, right, above and below p. When p is an enemy
		// piece, as in CheckForTakeovers, this counts how many of the mover's pieces flank it. p
		// itself never matches, because every offset is non-zero.
		int temp = 0;
		foreach (Transform o in Pieces) {
			if (p.GetComponent<OnlineGamePiece>().myPosition.x - 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y == o.GetComponent<OnlineGamePiece>().myPosition.y)
			{temp ++;}
			if (p.GetComponent<OnlineGamePiece>().myPosition.x + 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y == o.GetComponent<OnlineGamePiece>().myPosition.y)
			{temp ++;}
			
			if (p.GetComponent<OnlineGamePiece>().myPosition.x == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y -1 == o.GetComponent<OnlineGamePiece>().myPosition.y)
			{temp ++;}
			if (p.GetComponent<OnlineGamePiece>().myPosition.x == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y + 1 == o.GetComponent<OnlineGamePiece>().myPosition.y)
			{temp ++;}
		}
		return temp;
	}

	//Check if position has other peieces diagonal of it
	private int CheckPieceForTouchesD(Transform p) {
		// Diagonal counterpart of CheckPieceForTouchesVH, testing the four corner cells.
		int temp = 0;
		foreach (Transform k in Pieces) {
			if (p.GetComponent<OnlineGamePiece>().myPosition.x - 1 == k.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y - 1 == k.GetComponent<OnlineGamePiece>().myPosition.y)
			{temp ++;}
			if (p.GetComponent<OnlineGamePiece>().myPosition.x - 1 == k.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y + 1 == k.GetComponent<OnlineGamePiece>().myPosition.y)
			{temp ++;}
			
			if (p.GetComponent<OnlineGamePiece>().myPosition.x + 1 == k.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y - 1 == k.GetComponent<OnlineGamePiece>().myPosition.y)
			{temp ++;}
			if (p.GetComponent<OnlineGamePiece>().myPosition.x + 1 == k.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y + 1 == k.GetComponent<OnlineGamePiece>().myPosition.y)
			{temp ++;}
		}
		return temp;
	}

	/// <summary>
	/// True when at least four of this player's pieces each have two or more orthogonal, or two or
	/// more diagonal, own neighbours. Example: a 2x2 square gives every piece two orthogonal
	/// neighbours, so temp reaches 4 and the result is true.
	/// </summary>
	private bool IsTwisted() {
		bool result = false;
		int temp = 0;
		foreach (Transform u in Pieces) {
			if (CheckPieceForTouchesVH(u) >= 2 || CheckPieceForTouchesD(u) >= 2)
				temp ++;
		}
		if (temp >= 4)
			result = true;
		return result;
	}

	[RPC]
	public void RPCMovePiece(string name) {
		MovePiece (name);
	}
	/// <summary>
	/// Sends the tile's name, not the Transform, so every peer resolves the destination from the
	/// name alone. The server sends to Others and runs the RPC locally; a client sends to All.
	/// </summary>
	public void CallMP(Transform t){
		if (Network.isServer) {
			GetComponent<NetworkView> ().RPC ("RPCMovePiece", RPCMode.Others, t.name);
			RPCMovePiece(t.name);
		} else if (Network.isClient)
			GetComponent<NetworkView>().RPC("RPCMovePiece", RPCMode.All, t.name);
	}

	//Move the selected Piece the the selected Tile
	public void MovePiece(string tName) {
	// Characters 0 and 2 of the tile name must be single digits giving x and y; character 1 is
	// ignored. Example: a name starting "4-2" targets (4,2). A missing Target, a bad name or an
	// out-of-grid cell returns without changing the phase.
	if (Target == null || tName == null || tName.Length < 3) {
		return;
	}
	char[] ws = tName.ToCharArray (0, 3);
	string wx = ws[0].ToString();
	string wy = ws[2].ToString();
	int gx;
	int gy;
	if (!int.TryParse (wx, out gx) || !int.TryParse (wy, out gy)) {
		return;
	}
	var grid = transform.parent.GetComponent<OnlineBoard>().Grid.transform.GetComponent<OnlineGrid>().VisualGride;
	if (gx < 0 || gy < 0 || gx >= grid.GetLength (0) || gy >= grid.GetLength (1)) {
		return;
	}
	Vector2 item = new Vector2 (float.Parse (wx), float.Parse (wy));

	// A piece whose Dragon list holds exactly one entry can capture by moving. item2 is one step
	// from its old position toward the destination on each axis. Example: Target at (2,3) moving
	// to (4,3) gives item2 (3,3). The enemy standing there, with the last match winning, is looked
	// up before myPosition changes.
	if (Target.GetComponent<OnlineGamePiece>().Dragon.Count == 1) {
			Vector2 item2 = new Vector2(0,0);
			if (item.x > Target.GetComponent<OnlineGamePiece>().myPosition.x) {
				item2.x = Target.GetComponent<OnlineGamePiece>().myPosition.x + 1;
			} else if (item.x < Target.GetComponent<OnlineGamePiece>().myPosition.x) {
				item2.x = Target.GetComponent<OnlineGamePiece>().myPosition.x - 1;
			} else { 
				item2.x = Target.GetComponent<OnlineGamePiece>().myPosition.x;
			}
			if (item.y > Target.GetComponent<OnlineGamePiece>().myPosition.y) {
				item2.y = Target.GetComponent<OnlineGamePiece>().myPosition.y + 1;
			} else if (item.y < Target.GetComponent<OnlineGamePiece>().myPosition.y) {
				item2.y = Target.GetComponent<OnlineGamePiece>().myPosition.y - 1;
			} else { 
				item2.y = Target.GetComponent<OnlineGamePiece>().myPosition.y;
			}
			Transform attackPiece = null;
			foreach (Transform a in transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces) {
				if (a.GetComponent<OnlineGamePiece>().myPosition == item2) {
					attackPiece = a;
				}

			}


			Target.GetComponent<OnlineGamePiece>().myPosition=item;

			var target = transform.parent.GetComponent<OnlineBoard>().Grid.transform.GetComponent<OnlineGrid>().VisualGride[int.Parse (wx), int.Parse (wy)].transform;
			// The piece keeps its own height and takes only the tile's x and z.
			Target.position = new Vector3 (target.position.x, Target.position.y, target.position.z);  
			SoundScript.Instance.Play(0);

			Debug.Log("Game Phase: Take Over");
			// A piece jumped over is taken at once after a grid reset. With no such piece, the
			// phase goes to TakeOverBegin so that Update runs the adjacency check on the next
			// frame.
			if (attackPiece != null) {
				transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().resetGrid();
				TakeOverPiece (attackPiece);
			} else {
				Debug.Log("Game Phase: Take Over");
				transform.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.TakeOverBegin;
			}

		} else {
			
			// Every other piece just moves and hands off to Update through TakeOverBegin.
			Target.GetComponent<OnlineGamePiece>().myPosition=item;
			var target = transform.parent.GetComponent<OnlineBoard>().Grid.transform.GetComponent<OnlineGrid>().VisualGride[int.Parse (wx), int.Parse (wy)].transform;
			Target.position = new Vector3 (target.position.x, Target.position.y, target.position.z);
			// PlaySound is called locally here, so it plays the same clip as the direct
			// SoundScript call in the other branch.
			PlaySound (0);

			Debug.Log("Game Phase: Take Over");
			transform.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.TakeOverBegin;
		}

	}

	//--------------------------------------------------------   
	
	private void CheckForTakeovers(Transform p) {
		// Called from Update with Target as p, the piece that just moved. Only pieces already in
		// Attackables are tested. A candidate must sit orthogonally next to p and be flanked by at
		// least two of this player's pieces, p included. Each match marks the piece and its tile
		// active and bumps aoc.
		Debug.Log("Checking For Takerover :");
		Transform takeControlPiece = null;
		int aoc = 0;
		transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().resetGrid();
		foreach (Transform o in Attackables) {
			if (p.GetComponent<OnlineGamePiece>().myPosition.x - 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y == o.GetComponent<OnlineGamePiece>().myPosition.y && CheckPieceForTouchesVH(o) >= 2)
				{Debug.Log("-Option: Left");
				o.GetComponent<OnlineGamePiece>().Active = true;transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)o.GetComponent<OnlineGamePiece>().myPosition.x, (int)o.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true; takeControlPiece=o; aoc++;}
			if (p.GetComponent<OnlineGamePiece>().myPosition.x + 1 == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y == o.GetComponent<OnlineGamePiece>().myPosition.y && CheckPieceForTouchesVH(o) >= 2)
				{Debug.Log("-Option: Right");
				o.GetComponent<OnlineGamePiece>().Active = true;transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)o.GetComponent<OnlineGamePiece>().myPosition.x, (int)o.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true; takeControlPiece = o; aoc++;}
			
			if (p.GetComponent<OnlineGamePiece>().myPosition.x == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y -1 == o.GetComponent<OnlineGamePiece>().myPosition.y && CheckPieceForTouchesVH(o) >= 2)
				{Debug.Log("-Option: Up");
				o.GetComponent<OnlineGamePiece>().Active = true;transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)o.GetComponent<OnlineGamePiece>().myPosition.x, (int)o.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true; takeControlPiece = o; aoc++;}
			if (p.GetComponent<OnlineGamePiece>().myPosition.x == o.GetComponent<OnlineGamePiece>().myPosition.x && p.GetComponent<OnlineGamePiece>().myPosition.y + 1 == o.GetComponent<OnlineGamePiece>().myPosition.y && CheckPieceForTouchesVH(o) >= 2)
				{Debug.Log("-Option: Down");
				o.GetComponent<OnlineGamePiece>().Active = true;transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().VisualGride[(int)o.GetComponent<OnlineGamePiece>().myPosition.x, (int)o.GetComponent<OnlineGamePiece>().myPosition.y].GetComponent<OnlineTile>().Active = true; takeControlPiece=o; aoc++;}
		}
			
		// Exactly one option is captured automatically. Two or more set the Attack phase and leave
		// the lit options for a choice. None ends the turn and goes on to CheckForWin.
		if (aoc > 0) {
			if (aoc == 1) {
					transform.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().resetGrid();
				TakeOverPiece(takeControlPiece);
			}
				else {
				transform.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.Attack;
			}
		}
							
		else {
			Debug.Log("No TakeOver");
			Debug.Log("Game Phase: End Turn");
			transform.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.EndTurn;
			CheckForWin ();
			}
	}

	public void TakeOverPiece(Transform p) {
		// Looks up the piece's index in the enemy list, because the index is what crosses the
		// network. Both peers must therefore hold the enemy list in the same order.
		for (int i = 0; i < transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces.Count; i++) {
			if (p == transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces[i]) {
				if (IsServerPlayer) {
					if (Network.isServer) {
						GetComponent<NetworkView>().RPC("RPCTakeOverPiece", RPCMode.Others, i);
						RPCTakeOverPiece(i);
					}
				}
				else if (Network.isClient) {
					GetComponent<NetworkView>().RPC("RPCTakeOverPiece", RPCMode.All, i);
				}
			}
		}
	}

	[RPC]
	public void RPCTakeOverPiece(int index) {
		// An index outside the enemy list is ignored, so a stale or mismatched index changes
		// nothing.
		List<Transform> enemyPieces = transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces;
		if (index < 0 || index >= enemyPieces.Count) {
			return;
		}
		Transform p = enemyPieces[index];
		// The removal has to come before the reparenting. GetComponentInParent still finds the old
		// owner at that point; after the move it would find this player and remove the piece that
		// was just added.
		Pieces.Add (p);
		p.GetComponentInParent<OnlinePlayer>().Pieces.Remove (p);
		p.transform.parent = transform;		
		p.GetComponent<OnlineGamePiece>().SetUpSkin(SkinIndex);
		Debug.Log ("PIECE TAKE OVER");
		PlaySound (3);
		// Every capture ends by checking the heart, which in turn runs CheckForWin.
		CheckForHeartWithering ();
	}
	
	private void CheckForHeartWithering() {
		// An enemy left with only its Heart has that piece retagged Wither. CheckForWin counts
		// only "Heart" tags, so the enemy then has zero hearts and this player wins.
		if (transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces.Count == 1 && transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces[0].tag == "Heart") {
			transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces[0].tag = "Wither";
		}
		CheckForWin ();
	}
	
	//--------------------------------------------------------  
	
	private void CheckForWin() {
		// Only the server decides. If no enemy piece is tagged Heart, this player wins; otherwise
		// the turn passes to the enemy. Clients rely on the board to relay the outcome.
		if (Network.isServer) {
			Debug.Log ("CHECK FOR WIN");
			int heartCount = 0;
			foreach (Transform h in transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform).GetComponent<OnlinePlayer>().Pieces) {
				if (h.tag == "Heart") {
					heartCount ++;
				} 
			}
			if (heartCount == 0) {
				transform.parent.GetComponent<OnlineBoard>().WinGame(transform) ;
				
			} else {
				
				transform.parent.GetComponent<OnlineBoard>().SwitchPlayer (transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform));
				
			}
		}
	}
	
	/// <summary>
	/// Declares the enemy the winner through the board; no RPC is sent from here.
	/// </summary>
	public void ThrowGame() {
		transform.parent.GetComponent<OnlineBoard>().WinGame (transform.parent.GetComponent<OnlineBoard>().GetEnemy(transform));
	}

	[RPC]
	public void PlaySound(int index) {
		SoundScript.Instance.Play (index);
	}
}
