/*
 * Runs one board piece. Each frame it mirrors Selected into a highlight child, and once the piece
 * is tagged "Wither" it fades toward transparent black and is destroyed. Hover swaps between two
 * materials. Left clicks on an Active piece advance the shared Game phase: choose, cancel, or hand
 * the piece to the current Player's TakeOverPiece. The remaining methods link the owning Player's
 * Pieces by 8-way adjacency of myPosition. They build Dragon, then run depth-first path searches
 * over the shared stack and visited lists to set Active and fill EndPiece.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GamePiece : MonoBehaviour
{
    /// <summary>
    /// Gates both the hover material and click handling; only CheckForDragonChild and the traversal
    /// checks set it.
    /// </summary>
    public bool Active = false;
    public bool Selected = false;

    GameObject selection;

    /// <summary>
    /// Grid coordinates; two pieces are neighbours when x and y each differ by at most 1.
    /// </summary>
    public Vector2 myPosition;

    /// <summary>
    /// Index 0 is applied on mouse enter while Active, index 1 on mouse exit and by SetUpColor.
    /// </summary>
    Material[] pieceColor = new Material[2];

    /// <summary>
    /// Pieces on the current search path; FriendPieces skips them, so a path never revisits a
    /// piece.
    /// </summary>
    List<Transform> stack = new List<Transform>();
    /// <summary>
    /// Kept in step with stack; its Count is compared with Dragon.Count to tell when a path is long
    /// enough.
    /// </summary>
    List<Transform> visited = new List<Transform>();

    /// <summary>
    /// The connected group of this piece and its neighbours, rebuilt by DecideDragon.
    /// </summary>
    public List<Transform> Dragon = new List<Transform>();
    public List<Transform> EndPiece = new List<Transform>();

    // Use this for initialization
    void Start()
    {
        Selected = false;
        selection = transform.FindChild("Canvas").FindChild("Selection").gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        // SetActive is called only when the highlight's state differs from Selected, not every
        // frame.
        if(Selected == true)
        {
            if(selection.activeSelf == false)
            {
                selection.SetActive(true);
            }

        }else
        {
            if (selection.activeSelf == true)
            {
                selection.SetActive(false);
            }
        }

        // Each frame closes 5% of the remaining gap, so alpha goes 1, 0.95, 0.9025 and so on.
        if(transform.tag == "Wither")
        {
            Debug.Log("Wither Lerp");
            transform.GetComponent<Renderer>().material.color = Color.Lerp(transform.GetComponent<Renderer>().material.color, new Color(0.0f, 0.0f, 0.0f, 0.0f), .05f);
        }

        // Once the fade above has reached transparent black, the withered piece is removed.
        if(transform.GetComponent<Renderer>().material.color == new Color(0.0f, 0.0f, 0.0f, 0.0f))
        {
            Destroy(gameObject);
        }
    }

    private void OnMouseEnter()
    {
        if(Active == true)
        {
            transform.GetComponent<Renderer>().material = pieceColor[0];
        }
    }

    private void OnMouseExit()
    {
        transform.GetComponent<Renderer>().material = pieceColor[1];
    }

    /// <summary>
    /// GetMouseButtonDown is true only on the frame the left button goes down while the cursor is
    /// over this piece.
    /// </summary>
    private void OnMouseOver()
    {
        if(Input.GetMouseButtonDown(0) && Active == true)
        {
            SoundScript.Instance.Play(2);

            switch (Game.Instance.currentGamePhase)
            {
                case Game.GamePhases.ChoosePiece:
                    Debug.Log("Game Piece Targeted");
                    // The owning Player is found by walking up the parents.
                    transform.GetComponentInParent<Player>().target = transform;

                    Selected = true;

                    Debug.Log("Game Phase: Move");
                    Game.Instance.currentGamePhase = Game.GamePhases.Move;

                    transform.GetComponentInParent<Player>().ActivatePlaceables();
                    break;
                case Game.GamePhases.Move:
                    // Any Active piece clicked in this phase cancels the choice, not just the
                    // selected one.
                    Game.Instance.currentGamePhase = Game.GamePhases.ChoosePiece;

                    Game.Instance.BoardGrid.GetComponent<Gride>().resetGrid();
                    // The old target is deselected before the reference is cleared, since clearing
                    // first would leave nothing to deselect.
                    transform.GetComponentInParent<Player>().target.GetComponent<GamePiece>().Selected = false;
                    transform.GetComponentInParent<Player>().target = null;
                    transform.GetComponentInParent<Player>().ActivateMoveables();
                    break;
                case Game.GamePhases.Attack:
                    // Only pieces whose owner is not the active Player can be taken over.
                    if(transform.GetComponentInParent<Player>().Active == false)
                        Game.Instance.GetPlayer().GetComponent<Player>().TakeOverPiece(transform);
                    break;
                default:
                    break;
            }
        }
    }

    //TURN
    public void DecideDragon()
    {
        // Clearing first stops members of an earlier group from staying in the list.
        Dragon.Clear();
        LinkFriends(transform);
    }

    /// <summary>
    /// Recursive flood fill: for every piece of this piece's owner that neighbours p and is not yet
    /// in Dragon, recurse from it. With pieces at (2,3), (3,4) and (5,4), (3,4) joins as a diagonal
    /// neighbour, but (5,4) is 2 away in x and does not.
    /// </summary>
    void LinkFriends(Transform p)
    {
        if (Dragon.Contains(p) == false)
            Dragon.Add(p);

        for (int i = 0; i < transform.parent.GetComponent<Player>().Pieces.Count; i++)
        {
            Vector2 friendPos = transform.parent.GetComponent<Player>().Pieces[i].GetComponent<GamePiece>().myPosition;

            Vector2 checkPos = p.GetComponent<GamePiece>().myPosition;

            bool check = false;

            // The eight tests cover every offset with x and y in -1..1 except (0,0).
            if (friendPos.x == checkPos.x - 1 && friendPos.y == checkPos.y + 1)
                check = true;

            if (friendPos.x == checkPos.x + 0 && friendPos.y == checkPos.y + 1)
                check = true;

            if (friendPos.x == checkPos.x + 1 && friendPos.y == checkPos.y + 1)
                check = true;

            if (friendPos.x == checkPos.x - 1 && friendPos.y == checkPos.y)
                check = true;

            if (friendPos.x == checkPos.x + 1 && friendPos.y == checkPos.y)
                check = true;

            if (friendPos.x == checkPos.x - 1 && friendPos.y == checkPos.y - 1)
                check = true;

            if (friendPos.x == checkPos.x + 0 && friendPos.y == checkPos.y - 1)
                check = true;

            if (friendPos.x == checkPos.x + 1 && friendPos.y == checkPos.y - 1)
                check = true;

            // The Contains test stops neighbours from recursing into each other forever.
            if (check == true && Dragon.Contains(transform.parent.GetComponent<Player>().Pieces[i]) == false)
            {
                LinkFriends(transform.parent.GetComponent<Player>().Pieces[i]);
            }
        }
    }

    //PRE
    public void SetUpColor(Material main, Material hover)
    {
        pieceColor[0] = main;
        pieceColor[1] = hover;
        transform.GetComponent<Renderer>().material = pieceColor[1];
    }
    /// <summary>
    /// Seeding stack with this piece means FriendPieces returns all of its neighbours. An empty
    /// result marks an isolated piece, which becomes Active and is recorded in
    /// DragonChildrenPieces.
    /// </summary>
    public void CheckForDragonChild()
    {
        stack = new List<Transform>();
        visited = new List<Transform>();

        stack.Add(transform);
        visited.Add(transform);

        if (FriendPieces(transform).Count == 0)
        {
            Debug.Log("DC : " + myPosition);
            Active = true;
            transform.GetComponentInParent<Player>().DragonChildrenPieces.Add(transform);
        }
    }

    /// <summary>
    /// Two passes, each from freshly seeded lists, because the first pass leaves entries behind.
    /// The first sets Active and the second fills EndPiece.
    /// </summary>
    public void CheckForMoveAble()
    {
        stack = new List<Transform>();
        visited = new List<Transform>();

        stack.Add(transform);
        visited.Add(transform);

        Active = TraversalAlgorithm(transform);

        stack = new List<Transform>();
        visited = new List<Transform>();

        stack.Add(transform);
        visited.Add(transform);

        EndPiece.Clear();

        bool a = TraversalAlgorithm2(transform);
    }

    /// <summary>
    /// Same two passes as CheckForMoveAble, but with searches that stop one piece short of
    /// Dragon.Count.
    /// </summary>
    public void CheckAgain()
    {
        stack = new List<Transform>();
        visited = new List<Transform>();

        stack.Add(transform);
        visited.Add(transform);

        Active = TraversalAlgorithmMinusX(transform);

        stack = new List<Transform>();
        visited = new List<Transform>();

        stack.Add(transform);
        visited.Add(transform);

        EndPiece.Clear();

        bool a = TraversalAlgorithmMinusX2(transform);
    }

    /// <summary>
    /// Returns true when a chain of neighbours starting here, using no piece twice, reaches
    /// Dragon.Count pieces. For a line A-B-C, starting at A reaches A,B,C, so the result is true.
    /// Starting at B, both A and C are dead ends after two pieces, so the result is false.
    /// </summary>
    bool TraversalAlgorithm(Transform p)
    {
        List<Transform> friendPieces = FriendPieces(p);

        bool check = false;

        if(friendPieces.Count == 0)
        {
            // A dead end takes p back off the path.
            stack.Remove(p);
            visited.Remove(p);
        }
        else
        {
            for (int i = 0; i < friendPieces.Count; i++)
            {
                if(stack.Contains(friendPieces[i]) == false)
                {
                    stack.Add(friendPieces[i]);
                    visited.Add(friendPieces[i]);
                }

                if(visited.Count == Dragon.Count)
                {
                    check = true;
                }
                else if(TraversalAlgorithm(friendPieces[i]) == true)
                {
                    check = true;
                }
                else
                {
                    stack.Remove(friendPieces[i]);
                    visited.Remove(friendPieces[i]);
                }
            }
        }

        return check;
    }

    /// <summary>
    /// Unlike TraversalAlgorithm, it keeps going after a success. It records the last piece of
    /// every full-length path in EndPiece and backtracks each time. For the line A-B-C from A,
    /// EndPiece becomes {C}.
    /// </summary>
    bool TraversalAlgorithm2(Transform p)
    {
        Debug.Log("TraversalAlgorithm2");
        List<Transform> friendPieces = FriendPieces(p);

        bool check = false;

        if (friendPieces.Count == 0)
        {
            stack.Remove(p);
            visited.Remove(p);
        }
        else
        {
            for (int i = 0; i < friendPieces.Count; i++)
            {
                // Pieces still on the current path are skipped.
                if(visited.Contains(friendPieces[i]) == false)
                {
                    if(stack.Contains(friendPieces[i]) == false)
                    {
                        stack.Add(friendPieces[i]);
                        visited.Add(friendPieces[i]);
                    }

                    if (visited.Count == Dragon.Count)
                    {
                        EndPiece.Add(friendPieces[i]);
                        check = true;
                        stack.Remove(friendPieces[i]);
                        visited.Remove(friendPieces[i]);
                    }
                    else if (TraversalAlgorithm2(friendPieces[i]) == true)
                    {
                        check = true;

                        stack.Remove(friendPieces[i]);
                        visited.Remove(friendPieces[i]);
                    }
                    else
                    {
                        stack.Remove(friendPieces[i]);
                        visited.Remove(friendPieces[i]);
                    }
                }
            }
        }

        return check;
    }

    /// <summary>
    /// Succeeds when the path covers all but one piece of Dragon. For the line A-B-C from B, the
    /// path B,A reaches 2 and 2+1 equals 3, so the result is true.
    /// </summary>
    bool TraversalAlgorithmMinusX(Transform p)
    {
        List<Transform> friendPieces = FriendPieces(p);

        bool check = false;

        if (friendPieces.Count == 0)
        {
            stack.Remove(p);
            visited.Remove(p);
        }
        else
        {
            foreach (Transform pPiece in friendPieces)
            {
                if (stack.Contains(pPiece) == false)
                {
                    stack.Add(pPiece);
                    visited.Add(pPiece);
                }

                if (visited.Count + 1 == Dragon.Count)
                {
                    check = true;
                }
                else if (TraversalAlgorithmMinusX(pPiece) == true)
                {
                    check = true;
                }
                else
                {
                    stack.Remove(pPiece);
                    visited.Remove(pPiece);
                }
            }
        }

        return check;
    }

    /// <summary>
    /// Records in EndPiece the piece that ends each path one short of Dragon.Count, then
    /// backtracks. For the line A-B-C from B, EndPiece becomes {A, C}.
    /// </summary>
    bool TraversalAlgorithmMinusX2(Transform p)
    {
        List<Transform> friendPieces = FriendPieces(p);

        bool check = false;

        if (friendPieces.Count == 0)
        {
            stack.Remove(p);
            visited.Remove(p);
        }
        else
        {
            foreach (Transform pPiece in friendPieces)
            {
                if(stack.Contains(pPiece) == false)
                {
                    stack.Add(pPiece);
                    visited.Add(pPiece);
                }

                // A path that reaches the full count also records its last piece.
                if (visited.Count == Dragon.Count)
                {
                    EndPiece.Add(pPiece);
                }

                if (visited.Count + 1 == Dragon.Count)
                {
                    EndPiece.Add(pPiece);
                    stack.Remove(pPiece);
                    visited.Remove(pPiece);
                }
                else if (TraversalAlgorithmMinusX2(pPiece) == true)
                {
                    EndPiece.Add(pPiece);
                }
                else
                {
                    stack.Remove(pPiece);
                    visited.Remove(pPiece);
                }
            }
        }

        return check;
    }

    /// <summary>
    /// Returns the owner's pieces that neighbour p and are not on the current stack, which is what
    /// keeps every search on simple paths.
    /// </summary>
    List<Transform> FriendPieces(Transform p)
    {
        List<Transform> pList = transform.parent.GetComponent<Player>().Pieces;

        List<Transform> visitors = new List<Transform>();

        for (int i = 0; i < pList.Count; i++)
        {
            if (stack.Contains(pList[i]) == false)
            {
                Vector2 friendPos = pList[i].GetComponent<GamePiece>().myPosition;

                Vector2 checkPos = p.GetComponent<GamePiece>().myPosition;

                bool check = false;

                if (friendPos.x == checkPos.x - 1 && friendPos.y == checkPos.y + 1)
                    check = true;

                if (friendPos.x == checkPos.x + 0 && friendPos.y == checkPos.y + 1)
                    check = true;

                if (friendPos.x == checkPos.x + 1 && friendPos.y == checkPos.y + 1)
                    check = true;

                if (friendPos.x == checkPos.x - 1 && friendPos.y == checkPos.y)
                    check = true;

                if (friendPos.x == checkPos.x + 1 && friendPos.y == checkPos.y)
                    check = true;

                if (friendPos.x == checkPos.x - 1 && friendPos.y == checkPos.y - 1)
                    check = true;

                if (friendPos.x == checkPos.x + 0 && friendPos.y == checkPos.y - 1)
                    check = true;

                if (friendPos.x == checkPos.x + 1 && friendPos.y == checkPos.y - 1)
                    check = true;

                if (check == true)
                {
                    visitors.Add(pList[i]);
                }
            }
        }
        return visitors;
    }
}
