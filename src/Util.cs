/*
 * Converts a screen position to the world point on the camera's near clip plane.
 */
using UnityEngine;


public class Util : MonoBehaviour
{
    public static Vector3 ScreenToWorld(Camera camera, Vector3 position)
    {
        position.z = camera.nearClipPlane;
        return camera.ScreenToWorldPoint(position);
    }
}
