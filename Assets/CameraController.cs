/*
 * Asks the user for webcam permission when the object starts and, if it is granted, streams the
 * default camera onto the material of the plane's Renderer; if it is refused, nothing is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public WebCamTexture mCamera;
    public GameObject plane;

    // Start is called before the first frame update
    public void Start()
    {
        StartCoroutine(GetAccess());
    }

    public IEnumerator GetAccess()
    {
        Debug.Log(1);
        // Suspends the coroutine until the user answers the permission prompt, so the check below
        // sees the final decision.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            Debug.Log(2);
            WebCamTexture cameraTexture = new WebCamTexture();
            Debug.Log(3);
            Renderer rend = plane.GetComponent<Renderer>();
            Debug.Log(4);
            rend.material.mainTexture = cameraTexture;
            Debug.Log(5);
            cameraTexture.Play();
        } else {
            Debug.Log(6);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
