/*
 * Runs the game around a player-controlled blob that steps between grid cells with x from -3 to 3
 * and y from 0 to 5 at a fixed depth, while walls are spawned toward it every four seconds.
 * Holding space while pressing arrows leaves BlobPart bits in the cells passed through, and
 * RebuildTiles gives each bit four corner tiles chosen from its neighbours. Releasing space bursts
 * the bits into particles and returns the blob to row 0. Penalties drop floor edges one at a time;
 * once no undropped edge is under the blob the game is over, and everything falls and splashes
 * until R calls Reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class Blob : MonoBehaviour
{
    public GameObject bitPrefab;
    public GameObject[] bitTiles;
    public GameObject blobParticlePrefab;
    [HideInInspector] public bool destroyed = false;

    /// <summary>
    /// Grid cell the blob eases toward; Move steps it one unit, and Update copies the transform's z
    /// into it so only x and y ever change.
    /// </summary>
    Vector3 pos = Vector3.zero;
    /// <summary>
    /// Each bit's cell is read from its stored pos, not its transform, by LateUpdate and IsTileAt.
    /// </summary>
    [HideInInspector] public List<BlobPart> bits = new List<BlobPart>();

    public Edge[] edges;

    bool gameover = false;

    bool splashed = false;
    float fallspeed = 0f;
    public GameObject splashPrefab;

    public GameObject EdgePrefabA;
    public GameObject EdgePrefabB;

    public TextMesh displayBoard;
    int score = 0;
    int record = 0;
    int penalties;

    /// <summary>
    /// Reset clears score but not record, so record keeps the best score across restarts.
    /// </summary>
    public void AddScore(int s)
    {
        score += s;
        if (score > record)
        {
            record = score;
        }
    }
    public void AddPenalty()
    {
        penalties++;

        LoseEdge();
    }

    void Start()
    {
    }

    /// <summary>
    /// Starts far above the 4 s interval so a wall spawns on the first playing frame, both at
    /// startup and after Reset.
    /// </summary>
    float timeSinceSpawn = 1000f;
    public GameObject[] walls;
    /// <summary>
    /// Grows by 0.2 per spawned wall: the first wall gets 2, the fifth 2.8.
    /// </summary>
    float wallSpeed = 2f;
    List<Wall> allWalls = new List<Wall>();

    bool nextWallYellow = false;

    void Reset()
    {
        wallSpeed = 2f;
        score = 0;
        penalties = 0;
        gameover = false;
        destroyed = false;

        splashed = false;
        fallspeed = 0f;

        timeSinceSpawn = 1000f;

        for (int i = 0; i < bits.Count; i++)
        {
            Destroy(bits[i].gameObject);
        }
        bits = new List<BlobPart>();

        for (int i = 0; i < allWalls.Count; i++)
        {
            if (allWalls[i] && allWalls[i].gameObject)
            {
                Destroy(allWalls[i].gameObject);
            }
        }
        allWalls = new List<Wall>();

        pos = Vector3.zero;

        // Set before the edge loop because each edge's z is derived from it: edge i lands at 3.5 -
        // 4 + i = i - 0.5, so index 4 sits at the blob's z.
        transform.position = new Vector3(0, 0, 3.5f);

        // edges
        bool edgeLeftside = false;
        for (int i = 0; i < edges.Length; i++)
        {
            Destroy(edges[i].gameObject);

            GameObject g;
            if (!edgeLeftside)
                g = Instantiate(EdgePrefabA);
            else
                g = Instantiate(EdgePrefabB);

            // Even indices get EdgePrefabA, odd ones EdgePrefabB.
            edgeLeftside = !edgeLeftside;

            g.transform.position = new Vector3(0, -1f, transform.position.z - 4 + i);
            edges[i] = g.GetComponent<Edge>();
        }
    }

    /// <summary>
    /// Drops the lowest-indexed edge not yet marked dropped. An edge sets dropped only half a
    /// second after Drop, so a second penalty in that window picks the same edge and Drop ignores
    /// the repeat.
    /// </summary>
    void LoseEdge()
    {
        bool done = false;
        for (int i = 0; i < edges.Length; i++)
        {
            if (!done && edges[i].dropped == false)
            {
                edges[i].Drop();
                done = true;
            }
        }
    }

    /// <summary>
    /// True when an undropped edge lies within 0.55 of the blob's z; with edges one unit apart
    /// after Reset, one edge is in range.
    /// </summary>
    bool FloorBeneath()
    {
        foreach (Edge e in edges)
        {
            if (e.transform.position.z <= transform.position.z - 0.55f || e.transform.position.z >= transform.position.z + 0.55f)
                continue;

            if (!e.dropped)
                return true;
        }
        return false;
    }

    void Update()
    {
        displayBoard.text = "Score: " + score.ToString() + "\nRecord: " + record.ToString();
        if (gameover)
        {
            displayBoard.text += "\n\n ~GAME OVER ~\nPRESS 'R' TO RESTART";
        }

        if (Input.GetKeyDown("r"))
        {
            Reset();
        }
        if (Input.GetKeyDown("escape"))
        {
            Application.Quit();
        }

        // Nothing but Reset clears gameover, so the fall continues every frame once it starts.
        if (!FloorBeneath())
        {
            gameover = true;
        }

        if (gameover)
        {
            // Speed grows by 5 per second, so after one second the blob falls at 5 units per
            // second.
            fallspeed += Time.deltaTime * 5;

            transform.position -= Vector3.up * Time.deltaTime * fallspeed;
            for (int i = 0; i < bits.Count; i++)
            {
                bits[i].transform.position -= Vector3.up * Time.deltaTime * fallspeed;
                bits[i].transform.position = new Vector3(bits[i].transform.position.x, bits[i].transform.position.y, transform.position.z);
            }

            // Becomes true only when the blob and every bit are below y -0.5.
            destroyed = true;
            if (transform.position.y > -0.5f)
                destroyed = false;
            for (int i = 0; i < bits.Count; i++)
            {
                if (bits[i].transform.position.y > -0.5f)
                    destroyed = false;
            }

            // A bit below -1.7 spawns five splashes at y -1.5 and is removed; i-- keeps the loop
            // from skipping the bit shifted into slot i.
            for (int i = 0; i < bits.Count; i++)
            {
                if (bits[i].transform.position.y < -1.7f)
                {
                    for (int j = 0; j < 5; j++)
                    {
                        GameObject s = Instantiate(splashPrefab);
                        s.transform.position = new Vector3(bits[i].transform.position.x, -1.5f, bits[i].transform.position.z);
                        s.transform.position += new Vector3(Random.Range(-0.5f, 0.5f), 0, Random.Range(-0.2f, 0.2f));
                    }
                    Destroy(bits[i].gameObject);
                    bits.RemoveAt(i);
                    i--;
                }
            }

            // splashed limits the blob's own splash to one burst.
            if (transform.position.y < -1.7f && !splashed)
            {
                splashed = true;
                for (int j = 0; j < 5; j++)
                {
                    GameObject s = Instantiate(splashPrefab);
                    s.transform.position = new Vector3(transform.position.x, -1.5f, transform.position.z);
                    s.transform.position += new Vector3(Random.Range(-0.5f, 0.5f), 0, Random.Range(-0.2f, 0.2f));
                }
            }

            // Skips wall spawning and input while falling.
            return;
        }

        timeSinceSpawn += Time.deltaTime;
        if (timeSinceSpawn > 4f)
        {
            timeSinceSpawn = 0f;
            GameObject w = Instantiate(walls[Random.Range(0, walls.Length)]);
            w.transform.position = Vector3.forward * 27;
            w.GetComponent<Wall>().speed = wallSpeed;
            w.GetComponent<Wall>().blob = this;
            w.GetComponent<Wall>().yellow = nextWallYellow;
            allWalls.Add(w.GetComponent<Wall>());
            nextWallYellow = !nextWallYellow;
            wallSpeed += 0.2f;
        }

        bool shifting = Input.GetKey("space");

        if (Input.GetKeyDown("left"))
        {
            Move(Vector3.left, shifting);
        }
        if (Input.GetKeyDown("right"))
        {
            Move(Vector3.right, shifting);
        }
        if (Input.GetKeyDown("up"))
        {
            Move(Vector3.up, shifting);
        }
        if (Input.GetKeyDown("down"))
        {
            Move(Vector3.down, shifting);
        }

        // Keeps the target on the current z so the Lerp below eases only x and y.
        pos.z = transform.position.z;

        // Each frame closes deltaTime*20 of the remaining gap, about a third at 60 fps.
        transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime * 20);

        // Without space the target row returns to 0 with x kept, and every bit bursts into three
        // particles and is destroyed; once bits is empty this does nothing more.
        if (!shifting)
        {
            pos.y = 0;

            for (int j = 0; j < bits.Count; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    GameObject p = Instantiate(blobParticlePrefab);
                    p.transform.position = bits[j].pos + new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-0.3f, 0.3f), 0);
                }
                Destroy(bits[j].gameObject);
            }
            bits = new List<BlobPart>();
        }
    }

    /// <summary>
    /// Runs after Update, placing each bit at its stored cell and the blob's z; skipped in game
    /// over so the fall in Update moves them instead.
    /// </summary>
    private void LateUpdate()
    {
        if (gameover)
            return;

        for (int i = 0; i < bits.Count; i++)
        {
            bits[i].transform.position = new Vector3(bits[i].pos.x, bits[i].pos.y, transform.position.z);
        }
    }

    /// <summary>
    /// Bounds allow x from -3 to 3 and y from 0 to 5, with 0.1 slack for float drift; at x 3 a
    /// right move gives 4 &gt; 3.1 and is ignored. Without space only pos changes.
    /// </summary>
    void Move(Vector3 dir, bool shifting)
    {
        Vector3 nextPos = pos + dir.normalized;

        if (nextPos.y < -0.1f || nextPos.x < -3.1f || nextPos.x > 3.1f || nextPos.y > 5.1f)
        {
            return;
        }

        Vector3 oldPos = pos;
        pos += dir.normalized;

        // While stretching, the vacated cell and the new cell become bits, each only if empty.
        if (shifting)
        {
            GameObject g;
            if (!IsTileAt(oldPos))
            {
                g = Instantiate(bitPrefab);
                g.transform.position = oldPos;
                bits.Add(g.GetComponent<BlobPart>());
                bits[bits.Count - 1].pos = oldPos;
            }

            if (!IsTileAt(pos))
            {
                g = Instantiate(bitPrefab);
                g.transform.position = pos;
                bits.Add(g.GetComponent<BlobPart>());
                bits[bits.Count - 1].pos = pos;
            }

            // All bits are retiled, since a new bit changes its neighbours' corners too.
            RebuildTiles();
        }
    }

    /// <summary>
    /// Old tile children are destroyed before new ones are made; Destroy takes effect at frame end,
    /// so both sets exist until then.
    /// </summary>
    void RebuildTiles()
    {
        for (int j = 0; j < bits.Count; j++)
        {
            foreach (Transform t in bits[j].transform)
            {
                Destroy(t.gameObject);
            }
        }
        for (int i = 0; i < bits.Count; i++)
        {
            MakeTile(GetNWTile(bits[i]), bits[i]);
            MakeTile(GetNETile(bits[i]), bits[i]);
            MakeTile(GetSWTile(bits[i]), bits[i]);
            MakeTile(GetSETile(bits[i]), bits[i]);
        }
    }
    /// <summary>
    /// Parented at local zero so the tile moves with its bit; t indexes bitTiles, up to index 19.
    /// </summary>
    void MakeTile(int t, BlobPart b)
    {
        GameObject g = Instantiate(bitTiles[t]);
        g.transform.parent = b.transform;
        g.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Chooses from the cells above, left and up-left: 9 when all three are filled, 5 when above
    /// and left are but not the diagonal, 1 when neither, 17 for above only, 13 for left only.
    /// </summary>
    int GetNWTile(BlobPart b)
    {
        bool up = IsTileAt(b.pos + Vector3.up);
        bool left = IsTileAt(b.pos + Vector3.left);
        bool upleft = IsTileAt(b.pos + Vector3.left + Vector3.up);

        if (upleft && up && left)
        {
            return 9;
        }
        if (up && left)
        {
            return 5;
        }

        if (!up && !left)
        {
            return 1;
        }
        if (up && !left)
        {
            return 17;
        }
        if (!up && left)
        {
            return 13;
        }
        return -1;
    }

    /// <summary>
    /// Same scheme with above and right: 8, 4, 0, 16, 12; a bit with only a right neighbour gets
    /// 12.
    /// </summary>
    int GetNETile(BlobPart b)
    {
        bool up = IsTileAt(b.pos + Vector3.up);
        bool right = IsTileAt(b.pos + Vector3.right);
        bool upright = IsTileAt(b.pos + Vector3.right + Vector3.up);

        if (upright && up && right)
        {
            return 8;
        }
        if (up && right)
        {
            return 4;
        }

        if (!up && !right)
        {
            return 0;
        }
        if (up && !right)
        {
            return 16;
        }
        if (!up && right)
        {
            return 12;
        }
        return -1;
    }

    /// <summary>
    /// Same scheme with below and left: 11, 7, 2, 19, 15.
    /// </summary>
    int GetSWTile(BlobPart b)
    {
        bool down = IsTileAt(b.pos + Vector3.down);
        bool left = IsTileAt(b.pos + Vector3.left);
        bool downleft = IsTileAt(b.pos + Vector3.left + Vector3.down);

        if (downleft && down && left)
        {
            return 11;
        }
        if (down && left)
        {
            return 7;
        }

        if (!down && !left)
        {
            return 2;
        }
        if (down && !left)
        {
            return 19;
        }
        if (!down && left)
        {
            return 15;
        }
        return -1;
    }

    /// <summary>
    /// Same scheme with below and right: 10, 6, 3, 18, 14; a lone bit thus gets tiles 1, 0, 2 and
    /// 3.
    /// </summary>
    int GetSETile(BlobPart b)
    {
        bool down = IsTileAt(b.pos + Vector3.down);
        bool right = IsTileAt(b.pos + Vector3.right);
        bool downright = IsTileAt(b.pos + Vector3.right + Vector3.down);

        if (downright && down && right)
        {
            return 10;
        }
        if (down && right)
        {
            return 6;
        }

        if (!down && !right)
        {
            return 3;
        }
        if (down && !right)
        {
            return 18;
        }
        if (!down && right)
        {
            return 14;
        }
        return -1;
    }

    /// <summary>
    /// Counts bits only, so Move and the corner choosers ignore the blob's own cell.
    /// </summary>
    public bool IsTileAt(Vector3 p)
    {
        return IsTileAt(p, false);
    }
    /// <summary>
    /// Matches within 0.2 on x and y and ignores z; includeBlob also counts the blob's target cell.
    /// </summary>
    public bool IsTileAt(Vector3 p, bool includeBlob)
    {
        for (int i = 0; i < bits.Count; i++)
        {
            if (bits[i].pos.x < p.x + 0.2f && bits[i].pos.x > p.x - 0.2f
                && bits[i].pos.y < p.y + 0.2f && bits[i].pos.y > p.y - 0.2f)
            {
                return true;
            }
        }
        if (includeBlob && pos.x < p.x + 0.2f && pos.x > p.x - 0.2f
           && pos.y < p.y + 0.2f && pos.y > p.y - 0.2f)
        {
            return true;
        }

        return false;
    }

}
