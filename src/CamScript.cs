/*
 * Places the camera at x 0, y 1, five units past the blob on z, and eases its aim at the blob,
 * never below y 0.
 */
using UnityEngine;

public class CamScript : MonoBehaviour
{
    public Blob blob;

    void Start()
    {
    }
    
    void LateUpdate()
    {
        transform.position = new Vector3(0, 1, blob.transform.position.z + 5);
        Quaternion oldRot = transform.rotation;

        Vector3 target = blob.transform.position;

        if (target.y < 0)
            target.y = 0f;

        transform.LookAt(target);
        transform.rotation = Quaternion.Slerp(oldRot, transform.rotation, Time.deltaTime);
    }
}
