/*
 * Sways the object sideways up to 15 units on real time.
 */
using UnityEngine;

public class MenuBobDebug : MonoBehaviour {

    void Start()
    {
    }

    void Update()
    {
        transform.localPosition = Vector3.left * 15.0f * Mathf.Sin(Time.realtimeSinceStartup / 2.0f);
    }
}
