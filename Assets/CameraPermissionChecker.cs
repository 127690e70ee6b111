/*
 * Checks camera permission each time the object is enabled and sends every outcome through
 * PermissionCallback. That method either unlocks the webcam and starts menu face tracking, or
 * shows a panel whose button asks for permission again. iOS answers through a native call that
 * names this object and its callback by string. Android is checked directly and re-requested
 * through AndroidPermissionsManager, and a polling coroutine hands the result back to Unity's
 * frame loop.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.VideoChat;
using System.Collections;

public class CameraPermissionChecker : MonoBehaviour
{
    private const string CAMERA_PERMISSION = "android.permission.CAMERA";

    private bool _isMainThread;
    private string _result;

    private void OnEnable()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            CheckIOSPermission();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            CheckAndroidPermission();
        }
    }

    /// <summary>
    /// The result arrives as the string "true" or "false" because the iOS path calls this method by
    /// name with a string argument; any other value is treated as a refusal.
    /// </summary>
    private void PermissionCallback(string permissionWasGranted)
    {
        Debug.Log("Callback.permissionWasGranted = " + permissionWasGranted);

        if (permissionWasGranted == "true")
        {
            print("You can now use the camera");

            FFLWebCamera.singleton.HasPermission = true;
            FaceTrackerExample.FindFaceOnMenu.singleton.Start();
        }
        else
        {
            print("Please active camera access in Settings.");

            transform.Find("InstructionText").gameObject.SetActive(false);

            Transform panel = transform.Find("CameraPermissionPanel");

            panel.gameObject.SetActive(true);

            // Each refusal comes back here, so the last refusal's listener is dropped first.
            panel.Find("SettingsButton").GetComponent<Button>().onClick.RemoveAllListeners();
            panel.Find("SettingsButton").GetComponent<Button>().onClick.AddListener(() =>
            {
                panel.gameObject.SetActive(false);

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // The object name and the method name must match this GameObject and
                    // PermissionCallback, because the reply is addressed by these strings.
                    iOSCameraPermission.VerifyPermission(gameObject.name, "PermissionCallback", "true");
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    OnAndroidButtonPress();
                }
            });
        }
    }

    private void CheckIOSPermission()
    {
        iOSCameraPermission.VerifyPermission(gameObject.name, "PermissionCallback", "false");
    }

    private void CheckAndroidPermission()
    {
        if (AndroidPermissionsManager.IsPermissionGranted(CAMERA_PERMISSION))
        {
            PermissionCallback("true");
        }
        else
        {
            PermissionCallback("false");
        }
    }

    private void OnAndroidButtonPress()
    {
        // The coroutine starts before the request, so it is already polling when either permission
        // callback fires.
        StartCoroutine(WaitForMainThread());

        AndroidPermissionsManager.RequestPermission(new[] { CAMERA_PERMISSION }, new AndroidPermissionCallback(
            delegate (string grantedPermission)
            {
                // _result is written before the flag, so the coroutine never sees the flag set
                // alongside an old result.
                _result = "true";
                _isMainThread = true;
            },
            delegate (string deniedPermission)
            {
                _result = "false";
                _isMainThread = true;
            }));
    }

    private IEnumerator WaitForMainThread()
    {
        while (!_isMainThread)
        {
            yield return null;
        }

        // The flag is cleared before the callback runs, so a later request waits again instead of
        // passing straight through.
        _isMainThread = false;

        PermissionCallback(_result);
    }
}
