/*
 * Drives one networked game piece: it turns hover and clicks into RPCs that keep host and guest
 * boards in step, and it analyses the owning player's pieces as an 8-connected grid. The piece's
 * parent must carry an OnlinePlayer and its grandparent an OnlineBoard, whose CurrentGamePhase
 * decides whether a click chooses, moves or attacks. DecideDragon must run first to fill Dragon,
 * because CheckForMoveAble compares path lengths against Dragon.Count. The traversals share the
 * stack and visited fields with FriendPieces, so each check resets them before it starts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class OnlineGamePiece : MonoBehaviour {
    /// <summary>
    /// Set by CheckForDragonChild and CheckForMoveAble; it gates hover highlighting and clicks.
    /// </summary>
    public bool Active;
    /// <summary>
    /// Update mirrors this onto the Selection child every frame.
    /// </summary>
    public bool Selected;
    private GameObject selection;
    public Vector2 myPosition;
    /// <summary>
    /// Once MakeBlack or MakeWhite has run, slot 0 holds the plain skin material and slot 1 its
    /// hover variant; ChangeMaterial indexes into this array.
    /// </summary>
    public Material[] pieceColor = new Material[2];
    /// <summary>
    /// Pieces on the current search path. FriendPieces skips anything in it, so a path never
    /// revisits a piece.
    /// </summary>
    private List<Transform> stack = new List<Transform>();
    /// <summary>
    /// Kept in step with stack; its Count is the current path length, which is compared against
    /// Dragon.Count.
    /// </summary>
    private List<Transform> visited = new List<Transform>();
    /// <summary>
    /// The connected group of this player's pieces that contains this piece, filled by
    /// DecideDragon.
    /// </summary>
    public List<Transform> Dragon = new List<Transform>();
    /// <summary>
    /// Pieces where a path covering the whole dragon ends, filled by the second traversal; the same
    /// piece can be added more than once.
    /// </summary>
    public List<Transform> EndPiece = new List<Transform>();

    // Use this for initialization
    void Start()
    {
        Selected = false;
        // Assumes the child path Canvas/Selection exists.
        selection = transform.FindChild("Canvas").FindChild("Selection").gameObject;
    }
	
	// Update is called once per frame
	void Update ()
    {
        // SetActive is only called when the visible state actually differs from Selected.
        if (Selected)
        {
            if (!selection.activeSelf)
            {
                selection.SetActive(true);
            }
        }
        else
        {
            if (selection.activeSelf)
            {
                selection.SetActive(false);
            }
        }

        // Wither pieces move 5% of the remaining distance toward transparent black per frame, so
        // the fade speed depends on the frame rate.
        if(transform.tag == "Wither")
        {
            Debug.Log("Wither Lerp");
            transform.GetComponent<Renderer>().material.color = Color.Lerp(transform.GetComponent<Renderer>().material.color, new Color(0, 0, 0, 0), 0.05f);
        }
        
        // Once the Wither lerp has reached transparent black, the withered piece is removed.
        if(transform.GetComponent<Renderer>().material.color == new Color(0, 0, 0, 0))
        {
            Destroy(gameObject);
        }
	}

    /// <summary>
    /// Hover sends material index 0. An inactive piece never reacts. A piece's owner can highlight
    /// it in any phase, while the opposing side can only do so during Attack.
    /// </summary>
    void OnMouseEnter()
    {
        if (Active)
        {
            // The host sets its own material and sends the RPC to others. The guest sends to all,
            // itself included, so both boards show the hover.
            if (transform.parent.GetComponent<OnlinePlayer>().IsServerPlayer)
            {
                if (Network.isServer)
                {
                    GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.Others, 0);
                    ChangeMaterial(0);
                }
                else if (Network.isClient)
                {
                    // This is the host's piece as seen on the guest, so only an attacking guest
                    // may highlight it.
                    if (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.Attack)
                    {
                        GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.All, 0);
                    }
                }
            }
            else
            {
                if (Network.isClient)
                {
                    GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.All, 0);
                }
                else
                {
                    if(transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.Attack)
                    {
                        GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.Others, 0);
                        ChangeMaterial(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors OnMouseEnter with material index 1 and the same phase rules, but it has no Active
    /// check, so leaving any piece sends index 1.
    /// </summary>
    void OnMouseExit()
    {
        if (transform.parent.GetComponent<OnlinePlayer>().IsServerPlayer)
        {
            if (Network.isServer)
            {
                GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.Others, 1);
                ChangeMaterial(1);
            }
            else if (Network.isClient)
            {
                if (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.Attack)
                {
                    GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.All, 1);
                }
            }
        }
        else
        {
            if (Network.isClient)
            {
                GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.All, 1);
            }
            else
            {
                if (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.Attack)
                {
                    GetComponent<NetworkView>().RPC("ChangeMaterial", RPCMode.Others, 1);
                    ChangeMaterial(1);
                }
            }
        }
    }

    /// <summary>
    /// Handles a left click on an active piece. The owner chooses or moves according to the phase,
    /// and the opponent attacks during Attack; other phases do nothing.
    /// </summary>
    void OnMouseOver()
    {
        if (Active)
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (transform.parent.GetComponent<OnlinePlayer>().IsServerPlayer)
                {
                    if (Network.isServer)
                    {
                        GetComponent<NetworkView>().RPC("PlaySound", RPCMode.Others, 2);
                        PlaySound(2);
                        switch (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase)
                        {
                            case OnlineBoard.GamePhases.ChoosePiece:
                                GetComponent<NetworkView>().RPC("ChoosePiece", RPCMode.Others);
                                ChoosePiece();
                                break;
                            case OnlineBoard.GamePhases.Move:
                                GetComponent<NetworkView>().RPC("Move", RPCMode.Others);
                                Move();
                                break;
                        }
                    }
                    else if (Network.isClient)
                    {
                        //Server Player
                        if (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.Attack)
                        {
                            // The guest attacking a host piece sends Attack to All, so it runs on
                            // both machines; no click sound is sent in this branch.
                            GetComponent<NetworkView>().RPC("Attack", RPCMode.All);
                        }
                    }
                }
                else
                {
                    //Client Player
                    if (Network.isClient)
                    {
                        // The guest sends to all, itself included, so the click runs on both
                        // boards.
                        GetComponent<NetworkView>().RPC("PlaySound", RPCMode.All, 2);
                        switch (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase)
                        {
                            case OnlineBoard.GamePhases.ChoosePiece:
                                GetComponent<NetworkView>().RPC("ChoosePiece", RPCMode.All);
                                break;
                            case OnlineBoard.GamePhases.Move:
                                GetComponent<NetworkView>().RPC("Move", RPCMode.All);
                                break;
                        }
                    }
                    else
                    {
                        if (transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase == OnlineBoard.GamePhases.Attack)
                        {
                            // The host attacking a guest piece runs Attack locally and on the
                            // guest.
                            GetComponent<NetworkView>().RPC("Attack", RPCMode.Others);
                            Attack();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds Dragon from scratch, so stale members from an earlier group never remain.
    /// </summary>
    public void DecideDragon()
    {
        Dragon.Clear();

        LinkFriends(transform);
    }

    /// <summary>
    /// Recursive depth-first flood fill: it adds p, then recurses into every piece of this piece's
    /// player that touches p and is not yet in Dragon. The recursion depth can reach the number of
    /// pieces.
    /// </summary>
    void LinkFriends(Transform p)
    {
        if (!Dragon.Contains(p))
        {
            Dragon.Add(p);
        }

        for (int i = 0; i < transform.parent.GetComponent<OnlinePlayer>().Pieces.Count; i++)
        {
            Vector2 other = transform.parent.GetComponent<OnlinePlayer>().Pieces[i].GetComponent<OnlineGamePiece>().myPosition;
            Vector2 current = p.GetComponent<OnlineGamePiece>().myPosition;
            bool adjacent = false;

            // The eight checks accept any piece one step away horizontally, vertically or
            // diagonally, and a piece at p's own position matches none of them. From (3,4), both
            // (4,5) and (2,4) are adjacent, but (5,4) is not. The checks rely on exact equality of
            // the float components.
            if (other.x == current.x - 1 && other.y == current.y + 1)
            {
                adjacent = true;
            }

            if (other.x == current.x && other.y == current.y + 1)
            {
                adjacent = true;
            }

            if (other.x == current.x + 1 && other.y == current.y + 1)
            {
                adjacent = true;
            }

            if (other.x == current.x - 1 && other.y == current.y)
            {
                adjacent = true;
            }

            if (other.x == current.x + 1 && other.y == current.y)
            {
                adjacent = true;
            }

            if (other.x == current.x - 1 && other.y == current.y - 1)
            {
                adjacent = true;
            }

            if (other.x == current.x && other.y == current.y - 1)
            {
                adjacent = true;
            }

            if (other.x == current.x + 1 && other.y == current.y - 1)
            {
                adjacent = true;
            }

            if (adjacent && !Dragon.Contains(transform.parent.GetComponent<OnlinePlayer>().Pieces[i]))
            {
                LinkFriends(transform.parent.GetComponent<OnlinePlayer>().Pieces[i]);
            }
        }
    }

    /// <summary>
    /// Marks this piece active and adds it to the player's dragon children when no other piece of
    /// its player touches it. The list is appended to without a duplicate check.
    /// </summary>
    public void CheckForDragonChild()
    {
        // A fresh stack is needed because FriendPieces ignores pieces still left on it from an
        // earlier search.
        stack = new List<Transform>();
        visited = new List<Transform>();

        stack.Add(transform);
        visited.Add(transform);

        if (FriendPieces(transform).Count == 0)
        {
            Debug.Log("DC : " + myPosition);
            Active = true;
            transform.GetComponentInParent<OnlinePlayer>().DragonChildrenPieces.Add(transform);
        }
    }

    /// <summary>
    /// A piece is movable when a path of adjacent, non-repeating pieces that starts at it can cover
    /// Dragon.Count pieces. For a row A(0,0), B(1,0), C(2,0), the path A-B-C from A reaches 3, so A
    /// is active. From B, both A and C are dead ends, so B is not.
    /// </summary>
    public void CheckForMoveAble()
    {
        stack = new List<Transform>();
        visited = new List<Transform>();

        stack.Add(transform);
        visited.Add(transform);

        Active = TraversalAlgorithm(transform);

        // The second search needs a fresh path because the first one leaves a successful path on
        // stack.
        stack = new List<Transform>();
        visited = new List<Transform>();

        stack.Add(transform);
        visited.Add(transform);

        EndPiece.Clear();

        // Fills EndPiece; from A in the row example it records C.
        bool reachesEnd = TraversalAlgorithm2(transform);
    }

    //Bool for if the Move-able Pieces can reach all pieces
    bool TraversalAlgorithm(Transform p)
    {
        List<Transform> items = FriendPieces(p);

        bool etc = false;

        // A dead end removes p itself, which the caller then tries to remove again; List.Remove on
        // a missing item just returns false.
        if (items.Count == 0)
        {
            stack.Remove(p);
            visited.Remove(p);
        }
        else
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (!stack.Contains(items[i]))
                {
                    stack.Add(items[i]);
                    visited.Add(items[i]);
                }

                // This check runs after the push, so a neighbour that brings the path to the
                // target count ends the branch without recursing.
                if (visited.Count == Dragon.Count)
                {
                    etc = true;
                }
                else if (TraversalAlgorithm(items[i]))
                {
                    etc = true;
                }
                else
                {
                    stack.Remove(items[i]);
                    visited.Remove(items[i]);
                }
            }
        }

        return etc;
    }

    // Bool for Move-able Pieces are part of the outter layer
    bool TraversalAlgorithm2(Transform p)
    {
        List<Transform> items = FriendPieces(p);

        bool etc = false;

        if (items.Count == 0)
        {
            stack.Remove(p);
            visited.Remove(p);
        }
        else
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (!stack.Contains(items[i]))
                {
                    stack.Add(items[i]);
                    visited.Add(items[i]);
                }

                // Here items[i] is the last piece of a path that covers the whole dragon.
                if (visited.Count == Dragon.Count)
                {
                    EndPiece.Add(items[i]);
                    etc = true;

                    stack.Remove(items[i]);
                    visited.Remove(items[i]);
                }
                else if (TraversalAlgorithm2(items[i]))
                {
                    etc = true;
                    
                    stack.Remove(items[i]);
                    visited.Remove(items[i]);
                }
                else
                {
                    stack.Remove(items[i]);
                    visited.Remove(items[i]);
                }
            }
        }

        return etc;
    }

    //List that check pieces around the index for any possible moving route for the dragon
    List<Transform> FriendPieces(Transform p)
    {
        List<Transform> pieces = transform.parent.GetComponent<OnlinePlayer>().Pieces;

        List<Transform> friends = new List<Transform>();

        for (int i = 0; i < pieces.Count; i++)
        {
            if (!stack.Contains(pieces[i]))
            {
                Vector2 other = pieces[i].GetComponent<OnlineGamePiece>().myPosition;
                Vector2 current = p.GetComponent<OnlineGamePiece>().myPosition;
                bool adjacent = false;

                if (other.x == current.x - 1 && other.y == current.y + 1)
                {
                    adjacent = true;
                }

                if (other.x == current.x && other.y == current.y + 1)
                {
                    adjacent = true;
                }

                if (other.x == current.x + 1 && other.y == current.y + 1)
                {
                    adjacent = true;
                }

                if (other.x == current.x - 1 && other.y == current.y)
                {
                    adjacent = true;
                }

                if (other.x == current.x + 1 && other.y == current.y)
                {
                    adjacent = true;
                }

                if (other.x == current.x - 1 && other.y == current.y - 1)
                {
                    adjacent = true;
                }

                if (other.x == current.x && other.y == current.y - 1)
                {
                    adjacent = true;
                }

                if (other.x == current.x + 1 && other.y == current.y - 1)
                {
                    adjacent = true;
                }

                if (adjacent)
                {
                    friends.Add(pieces[i]);
                }
            }
        }

        return friends;
    }

    /// <summary>
    /// Only a piece whose owning player is not Active can be taken; the player returned by the
    /// board's GetPlayer takes it over.
    /// </summary>
    [RPC]
    public void Attack()
    {
        if (!transform.GetComponentInParent<OnlinePlayer>().Active)
        {
            transform.parent.parent.GetComponent<OnlineBoard>().GetPlayer().GetComponent<OnlinePlayer>().TakeOverPiece(transform);
        }
    }

    /// <summary>
    /// Clicking a piece during Move cancels the selection. The phase returns to ChoosePiece, the
    /// grid resets, the current Target is deselected and cleared, and the movable pieces are
    /// activated again. Target must already have been set by ChoosePiece.
    /// </summary>
    [RPC]
    public void Move()
    {
        transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.ChoosePiece;
        transform.parent.parent.GetComponent<OnlineBoard>().Grid.GetComponent<OnlineGrid>().resetGrid();
        transform.GetComponentInParent<OnlinePlayer>().Target.GetComponent<OnlineGamePiece>().Selected = false;
        transform.GetComponentInParent<OnlinePlayer>().Target = null;
        transform.GetComponentInParent<OnlinePlayer>().ActivateMoveables();
    }

    /// <summary>
    /// Makes this piece the player's Target, which Update then shows through its Selection marker,
    /// advances to Move and asks the player to activate placeables.
    /// </summary>
    [RPC]
    public void ChoosePiece()
    {
        Debug.Log("Game Piece Targeted");
        transform.parent.GetComponent<OnlinePlayer>().Target = transform;
        Selected = true;
        Debug.Log("Game Phase: Move");
        transform.parent.parent.GetComponent<OnlineBoard>().CurrentGamePhase = OnlineBoard.GamePhases.Move;
        transform.GetComponentInParent<OnlinePlayer>().ActivatePlaceables();
    }

    [RPC]
    public void PlaySound(int index)
    {
        // The index goes straight to the shared SoundScript; clicks use 2.
        SoundScript.Instance.Play(index);
    }

    /// <summary>
    /// Pieces of the host player get the black skin and pieces of the guest player the white one.
    /// The host applies it locally and on the guest, while the guest sends it to the server only
    /// and does not apply it locally here.
    /// </summary>
    public void SetUpSkin(int index)
    {
        if (transform.parent.GetComponent<OnlinePlayer>().IsServerPlayer)
        {
            if (Network.isServer)
            {
                GetComponent<NetworkView>().RPC("MakeBlack", RPCMode.Others, index);
                MakeBlack(index);
            }
            else if (Network.isClient)
            {
                GetComponent<NetworkView>().RPC("MakeBlack", RPCMode.Server, index);
            }
        }
        else
        {
            if (Network.isServer)
            {
                GetComponent<NetworkView>().RPC("MakeWhite", RPCMode.Others, index);
                MakeWhite(index);
            }
            else if (Network.isClient)
            {
                GetComponent<NetworkView>().RPC("MakeWhite", RPCMode.Server, index);
            }
        }
    }

    [RPC]
    public void ChangeMaterial(int index)
    {
        // Out-of-range indices are ignored, so a stray RPC cannot index past pieceColor.
        if (index < 0 || index >= pieceColor.Length)
        {
            return;
        }
        transform.GetComponent<Renderer>().material = pieceColor[index];
    }

    [RPC]
    public void MakeBlack(int index)
    {
        // ElementAtOrDefault yields null for an index outside the skin list, so an unknown skin
        // index, or a null entry, leaves the piece unchanged.
        if (GameManager.Instance.PieceSkins.ElementAtOrDefault(index) == null)
        {
            return;
        }
        // Heart-tagged pieces use the heart materials and every other tag uses the plain piece
        // ones; in both cases the renderer starts on slot 1.
        if (transform.tag == "Heart")
        {
            pieceColor[0] = GameManager.Instance.PieceSkins[index].transform.GetComponent<PieceSkin>().Black_Heart;
            pieceColor[1] = GameManager.Instance.PieceSkins[index].transform.GetComponent<PieceSkin>().Black_Heart_Hover;
            transform.GetComponent<Renderer>().material = pieceColor[1];
        }
        else
        {
            pieceColor[0] = GameManager.Instance.PieceSkins[index].transform.GetComponent<PieceSkin>().Black_Piece;
            pieceColor[1] = GameManager.Instance.PieceSkins[index].transform.GetComponent<PieceSkin>().Black_Piece_Hover;
            transform.GetComponent<Renderer>().material = pieceColor[1];
        }
    }

    [RPC]
    public void MakeWhite(int index)
    {
        // Same as MakeBlack, but with the white materials.
        if (GameManager.Instance.PieceSkins.ElementAtOrDefault(index) == null)
        {
            return;
        }
        if (transform.tag == "Heart")
        {
            pieceColor[0] = GameManager.Instance.PieceSkins[index].transform.GetComponent<PieceSkin>().White_Heart;
            pieceColor[1] = GameManager.Instance.PieceSkins[index].transform.GetComponent<PieceSkin>().White_Heart_Hover;
            transform.GetComponent<Renderer>().material = pieceColor[1];
        }
        else
        {
            pieceColor[0] = GameManager.Instance.PieceSkins[index].transform.GetComponent<PieceSkin>().White_Piece;
            pieceColor[1] = GameManager.Instance.PieceSkins[index].transform.GetComponent<PieceSkin>().White_Piece_Hover;
            transform.GetComponent<Renderer>().material = pieceColor[1];
        }
    }
}
