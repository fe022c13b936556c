/*
 * BlobPart only stores a bit's grid cell for Blob. BlobParticle flies off in a random horizontal
 * direction with upward speed 2 to 3, gravity 15, shrinking from 0.4 until gone after at most 0.4
 * s. BlobTilePiece has no behaviour.
 */
using UnityEngine;

public class BlobPart : MonoBehaviour
{
    public Vector3 pos;
}

public class BlobParticle : MonoBehaviour
{
    Vector3 motion;
    float scale = 0.4f;

    private void Start()
    {
        motion = Vector3.zero;
        float a = Random.Range(0f, 360f);
        motion.x = Mathf.Sin(a);
        motion.z = Mathf.Cos(a);

        motion.y = Random.Range(2.0f, 3.0f);
    }

    void Update()
    {
        motion.y -= Time.deltaTime * 15;

        transform.position += motion * Time.deltaTime * 2;

        scale -= Time.deltaTime;
        if (transform.position.y < -0.5f || scale < 0)
        {
            Destroy(gameObject);
        }
        else
        {
            transform.localScale = Vector3.one * scale;
        }
    }
}

public class BlobTilePiece : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
