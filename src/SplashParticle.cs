/*
 * A splash piece thrown in a random horizontal direction with upward speed 2 to 3, slowed by
 * gravity 10 and shrinking from 0.4; it is destroyed below y -2 or after 0.4 s.
 */
using UnityEngine;

public class SplashParticle : MonoBehaviour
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
        motion.y -= Time.deltaTime * 10;

        transform.position += motion * Time.deltaTime * 2;

        scale -= Time.deltaTime;
        if (transform.position.y < -2f || scale < 0)
        {
            Destroy(gameObject);
        }
        else
        {
            transform.localScale = Vector3.one * scale;
        }
    }
}
