using UnityEngine;
using System.Collections;

/// <summary>
/// This script is used to enable an object after the specified number of seconds has passed.
/// </summary>

public class DelayedEnable : MonoBehaviour
{
    public GameObject target;
    public float seconds;

	IEnumerator Start()
    {
        yield return new WaitForSeconds(seconds);
        target.SetActive(true);
    }
}
