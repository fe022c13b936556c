using UnityEngine;

/// <summary>
/// Added to a dropped edge's tiles: the tile falls, gaining speed, and splashes into the water.
/// </summary>
public class TileParticle : MonoBehaviour
{
    public GameObject splashPrefab;
    float fallspeed = 0f;

    void Update()
    {
        fallspeed += Time.deltaTime * 5;
        transform.position -= Vector3.up * Time.deltaTime * fallspeed;

        if (transform.position.y < -1.7f)
        {
            for (int j = 0; j < 5; j++)
            {
                GameObject s = Instantiate(splashPrefab);
                s.transform.position = new Vector3(transform.position.x, -1.5f, transform.position.z);
                s.transform.position += new Vector3(Random.Range(-0.5f, 0.5f), 0, Random.Range(-0.2f, 0.2f));
            }
            Destroy(gameObject);
        }
    }
}
