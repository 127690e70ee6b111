/*
 * Copies the loader object from the inspector into a static global during Awake.
 */
using UnityEngine;

public class StartSetter : MonoBehaviour
{
    public GameObject loader; 

    private void Awake()
    {
        FaceTrackerExample.GlobalParams.loader = loader;
    }

}
