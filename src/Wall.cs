using UnityEngine;

/// <summary>
/// A panel over the blob's grid that comes toward the blob: its child blocks are its solid cells and
/// the cells with no block are its hole. It judges the blob once, on reaching the blob's z.
/// </summary>
public class Wall : MonoBehaviour
{
    public float speed;
    public Blob blob;
    public bool yellow;

    bool judged = false;

    void Start()
    {
        if (yellow)
        {
            foreach (Transform t in transform)
            {
                t.GetComponent<Renderer>().material.color = Color.yellow;
            }
        }
    }

    void Update()
    {
        transform.position -= Vector3.forward * speed * Time.deltaTime;

        // A blob fallen into the water is not judged.
        if (!judged && transform.position.z <= blob.transform.position.z)
        {
            judged = true;
            if (!blob.destroyed)
            {
                Judge();
            }
        }

        if (transform.position.z < -5)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Any filled cell on a block costs a penalty; otherwise every filled cell scores.
    /// </summary>
    void Judge()
    {
        int filled = 0;
        bool hit = false;
        for (int x = -3; x <= 3; x++)
        {
            for (int y = 0; y <= 5; y++)
            {
                Vector3 cell = new Vector3(x, y, 0);
                if (blob.IsTileAt(cell, true))
                {
                    filled++;
                    if (IsSolidAt(cell))
                    {
                        hit = true;
                    }
                }
            }
        }

        if (hit)
        {
            blob.AddPenalty();
        }
        else
        {
            blob.AddScore(filled);
        }
    }

    bool IsSolidAt(Vector3 cell)
    {
        foreach (Transform t in transform)
        {
            if (t.localPosition.x < cell.x + 0.2f && t.localPosition.x > cell.x - 0.2f
                && t.localPosition.y < cell.y + 0.2f && t.localPosition.y > cell.y - 0.2f)
            {
                return true;
            }
        }
        return false;
    }
}
