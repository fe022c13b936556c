/*
 * Builds a playable scene out of bare objects, hands it to a Blob, and drives the game from text
 * lines. BuildScene first calls Engine.NewScene and then makes templates with Prefab. It fills the
 * blob's fields with those templates and instantiates the edges and camera. Run builds the scene
 * and turns each input line into a key set and a frame count for Engine.Frame. After each line it
 * writes the board text if that text changed, then a one-line Screen summary.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start, doing the engine's part: BuildScene lays the scene out of blank placeholder objects, and
/// Run holds the keys that each input line names and shows the screen as text.
/// </summary>
public static class Example
{
    public static void Main()
    {
        // Reads the console until input ends or the game quits.
        Run(System.Console.In, System.Console.Out);
    }

    public static Blob BuildScene()
    {
        Engine.NewScene();

        // One splash template is shared by the blob and both edge templates.
        GameObject splash = Prefab<SplashParticle>("Splash");
        // Prefab only makes a template, so the blob is a live clone made by Instantiate, while the
        // prefab fields below stay templates.
        Blob blob = Object.Instantiate(Prefab<Blob>("Blob")).GetComponent<Blob>();
        blob.transform.position = new Vector3(0, 0, 3.5f);
        blob.bitPrefab = Prefab<BlobPart>("Bit");
        blob.bitTiles = new GameObject[20];
        for (int i = 0; i < 20; i++)
        {
            // The twenty tile templates are named "0" to "19" by index.
            blob.bitTiles[i] = Prefab<BlobTilePiece>(i.ToString());
        }
        blob.blobParticlePrefab = Prefab<BlobParticle>("BlobParticle");
        blob.splashPrefab = splash;
        blob.EdgePrefabA = EdgePrefab("EdgeA", splash);
        blob.EdgePrefabB = EdgePrefab("EdgeB", splash);
        blob.displayBoard = Object.Instantiate(Prefab<TextMesh>("Board")).GetComponent<TextMesh>();
        // These are three wall templates. The first has a one-cell hole at (0,0). The second has a
        // column hole at x -2 for rows 0 to 2. The third has a row hole at y 0 for x 1 to 3.
        blob.walls = new GameObject[]
        {
            WallPrefab(new Vector3(0, 0, 0)),
            WallPrefab(new Vector3(-2, 0, 0), new Vector3(-2, 1, 0), new Vector3(-2, 2, 0)),
            WallPrefab(new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0)),
        };

        // Laid as Blob.Reset lays them: edge i at z -0.5 + i, A and B alternating.
        blob.edges = new Edge[10];
        for (int i = 0; i < blob.edges.Length; i++)
        {
            // Even indices take A and odd ones take B. Edge 4 lands at z 3.5, the same z as the
            // blob.
            GameObject e = Object.Instantiate(i % 2 == 0 ? blob.EdgePrefabA : blob.EdgePrefabB);
            e.transform.position = new Vector3(0, -1f, -0.5f + i);
            blob.edges[i] = e.GetComponent<Edge>();
        }

        // The camera starts where CamScript keeps it, facing the blob.
        GameObject cam = Object.Instantiate(Prefab<CamScript>("Camera"));
        // The camera starts one unit up and five units behind the blob along z.
        cam.transform.position = new Vector3(0, 1, 8.5f);
        cam.transform.LookAt(blob.transform.position);
        cam.GetComponent<CamScript>().blob = blob;
        return blob;
    }

    static GameObject Prefab<T>(string name) where T : Component
    {
        GameObject g = new GameObject(name);
        // The object keeps the given name, and T is its only added component.
        g.AddComponent<T>();
        return g;
    }

    static GameObject Child(GameObject parent, string name, Vector3 at)
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent.transform;
        // The position is local, so it is measured from the parent.
        g.transform.localPosition = at;
        return g;
    }

    static GameObject EdgePrefab(string name, GameObject splash)
    {
        GameObject g = Prefab<Edge>(name);
        Edge edge = g.GetComponent<Edge>();
        edge.tiles = new GameObject[7];
        for (int x = -3; x <= 3; x++)
        {
            // x from -3 to 3 maps to indices 0 to 6, and each tile sits at its own x.
            edge.tiles[x + 3] = Child(g, "Tile", new Vector3(x, 0, 0));
        }
        edge.edgeBase = Child(g, "Base", new Vector3(0, -1, 0));
        edge.splashPrefab = splash;
        return g;
    }

    /// <summary>
    /// A block at each cell of the 7 by 6 panel but the hole's.
    /// </summary>
    static GameObject WallPrefab(params Vector3[] hole)
    {
        GameObject g = Prefab<Wall>("Wall");
        // Except compares whole Vector3 values. Both Cells and the hole hold integer coordinates,
        // so they match exactly: 42 cells minus a one-cell hole give 41 blocks.
        foreach (Vector3 cell in Cells().Except(hole))
        {
            Child(g, "Block", cell).AddComponent<Renderer>();
        }
        return g;
    }

    static Vector3[] Cells()
    {
        // i % 7 - 3 gives x from -3 to 3, and i / 7 gives y from 0 to 5. For example, i = 10 gives
        // (0,1).
        return Enumerable.Range(0, 42).Select(i => new Vector3(i % 7 - 3, i / 7, 0)).ToArray();
    }

    /// <summary>
    /// Each line names the keys held, optionally followed by seconds to hold them (else one frame).
    /// Ends at the end of the input or when the game quits.
    /// </summary>
    public static void Run(TextReader input, TextWriter output)
    {
        Blob blob = BuildScene();
        string board = null;
        string line;
        // hasQuit is checked before ReadLine, so no line is consumed once the game has quit.
        while (!Application.hasQuit && (line = input.ReadLine()) != null)
        {
            string[] keys = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            float seconds = 0;
            // A trailing number is read as seconds, with the invariant culture so "0.5" parses in
            // any locale. For example, "left up 0.5" gives the keys left and up for 30 frames. A
            // line holding only "2" gives no keys for 120 frames.
            if (keys.Length > 0 && float.TryParse(keys[keys.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                keys = keys.Take(keys.Length - 1).ToArray();
            }
            // This rounds to the nearest frame at 60 per second, and gives at least one frame. For
            // example, 0.01 s gives 0.6 + 0.5, truncated to 1.
            int frames = System.Math.Max(1, (int)(seconds * 60 + 0.5f));
            // A quit partway through a line stops its remaining frames.
            for (int i = 0; i < frames && !Application.hasQuit; i++)
            {
                Engine.Frame(1 / 60f, keys);
            }

            // board starts null, so the first non-null text is printed, and after that only
            // changes are printed.
            if (blob.displayBoard.text != board)
            {
                board = blob.displayBoard.text;
                output.WriteLine(board);
            }
            output.WriteLine(Screen(blob));
        }
    }

    static string Screen(Blob blob)
    {
        string s = "blob " + blob.transform.position + " bits";
        foreach (BlobPart b in blob.bits)
        {
            s += " " + Cell(b.pos);
        }
        foreach (Wall w in Object.FindObjectsOfType<Wall>())
        {
            // The first child block's colour decides whether the wall is reported as yellow or
            // plain.
            Transform[] blocks = w.transform.Cast<Transform>().ToArray();
            s += " | wall z " + w.transform.position.z.ToString("F2", CultureInfo.InvariantCulture)
                + (blocks[0].GetComponent<Renderer>().material.color.Equals(Color.yellow) ? " yellow" : " plain") + " hole";
            // The hole is found again as the grid cells that have no child block at that local
            // position.
            foreach (Vector3 cell in Cells().Except(blocks.Select(t => t.localPosition)))
            {
                s += " " + Cell(cell);
            }
        }
        int particles = Object.FindObjectsOfType<BlobParticle>().Length + Object.FindObjectsOfType<SplashParticle>().Length
            + Object.FindObjectsOfType<TileParticle>().Length;
        // Only the first camera found is reported.
        Transform cam = Object.FindObjectsOfType<CamScript>()[0].transform;
        return s + " | edges dropped " + blob.edges.Count(e => e.dropped) + " | particles " + particles
            + " | camera " + cam.position + " looking " + cam.forward;
    }

    static string Cell(Vector3 p)
    {
        return "(" + p.x + "," + p.y + ")";
    }
}
