/*
 * Each frame, moves the cloud with the wind, wraps it inside a square centred where the camera's
 * view meets the ground plane, offsets the lower part along the sun's horizontal direction, and
 * fades the upper material in as the camera rises.
 */
using UnityEngine;


/// <summary>
/// Clouds move along with the wind.
/// </summary>

public class GameCloud : MonoBehaviour
{
    const float maxSpeed = 4.0f;
    /// <summary>
    /// These are half-sizes of the wrap square, so it spans 120 units on each axis.
    /// </summary>
    const float maxX = 60.0f;
    const float maxZ = 60.0f;

    public Transform upper;
    public Transform lower;

    Transform mTrans;
    Camera mCam;
    Plane mPlane;
    Material mMat;

    void Awake ()
    {
        mTrans = transform;
        mPlane = new Plane(Vector3.up, 0.0f);
        mCam = Camera.main;
        mMat = upper.GetComponent<Renderer>().material;
    }

    void Start () { mTrans.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f); }

    void Update ()
    {
        // While the game is paused, the cloud neither moves nor fades.
        if (Time.timeScale == 0f) return;

        Vector3 wind;
        float strength;
        GameWind.GetAt(mTrans.position, out wind, out strength, true);
        wind.y = 0f;
        Vector3 loc = mTrans.position;
        loc += wind * (strength * Time.deltaTime * maxSpeed);

        mTrans.position = loc;

        Ray ray = mCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        float dist = 0f;
        if (mPlane.Raycast(ray, out dist))
        {
            Vector3 pivot = ray.origin + ray.direction * dist;
            pivot.y = 0f;

            float minX = pivot.x - maxX;
            float endX = pivot.x + maxX;
            float minZ = pivot.z - maxZ;
            float endZ = pivot.z + maxZ;
            bool changed = false;

            // Each step shifts by the full 120-unit width, so a cloud leaving one side re-enters
            // the other: with the pivot at x 0, x -61 becomes 59.
            while (loc.x < minX) { loc.x += 120f; changed = true; }
            while (loc.x > endX) { loc.x -= 120f; changed = true; }
            while (loc.z < minZ) { loc.z += 120f; changed = true; }
            while (loc.z > endZ) { loc.z -= 120f; changed = true; }

            if (changed)
            {
                mTrans.position = loc;
                // A new random heading is applied after a wrap.
                mTrans.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
            }
        }

        Vector3 dir = GameSun.direction;
        dir.y = 0f;
        // The offset grows with the upper part's local height.
        dir *= upper.localPosition.y;
        lower.position = mTrans.position + dir;

        Color c = mMat.color;
        // Alpha is 0 at camera height 12 and 1 at 19, because Lerp clamps its factor to the range
        // 0 to 1.
        c.a = Mathf.Lerp(0f, 1f, (mCam.transform.position.y - 12f) / 7f);
        mMat.color = c;
    }
}
