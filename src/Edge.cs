/*
 * Once Drop is called, an edge waits 0.5 s, then sets dropped, which Blob's floor check reads, and
 * gives each tile a TileParticle with the splash prefab. Meanwhile its base falls ever faster
 * until below y -5.
 */
using UnityEngine;

public class Edge : MonoBehaviour
{
    public GameObject[] tiles;
    public GameObject edgeBase;
    [HideInInspector] public bool dropped = false;

    float dropWait = 0f;
    bool dropping = false;

    float fallRate = 3;

    public GameObject splashPrefab;

    void Start()
    {
    }

    void Update()
    {
        if (dropping)
        {
            dropWait += Time.deltaTime;

            if (!dropped && dropWait > 0.5f)
            {
                dropped = true;
                foreach (GameObject g in tiles)
                {
                    g.AddComponent<TileParticle>();
                    g.GetComponent<TileParticle>().splashPrefab = splashPrefab;
                }
            }
        }

        if (dropping)
        {
            if (edgeBase.transform.position.y > -5)
            {
                fallRate += Time.deltaTime * 10;
                edgeBase.transform.position -= Vector3.up * fallRate * Time.deltaTime;
            }
        }

    }

    public void Drop()
    {
        // Repeat calls are ignored.
        if (dropping)
            return;

        dropping = true;
    }
}
