// Stand-in for the Android runtime-permission plug-in: grants unless CAMERA_PERMISSION=denied.
using System;

public class AndroidPermissionCallback
{
    internal readonly Action<string> OnGranted;
    internal readonly Action<string> OnDenied;

    public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback)
    {
        OnGranted = onGrantedCallback;
        OnDenied = onDeniedCallback;
    }
}

public static class AndroidPermissionsManager
{
    /// <summary>Only the camera can be refused: by CAMERA_PERMISSION=denied, read at each call.</summary>
    public static bool IsPermissionGranted(string permissionName)
    {
        bool denied = string.Equals(Environment.GetEnvironmentVariable("CAMERA_PERMISSION"), "denied", StringComparison.OrdinalIgnoreCase);
        return !(denied && permissionName == "android.permission.CAMERA");
    }

    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
    {
        // Each name is answered at once, before RequestPermission returns, with no dialog; the
        // Android request shows the user a dialog and answers later.
        foreach (string name in permissionNames)
        {
            (IsPermissionGranted(name) ? callback.OnGranted : callback.OnDenied)?.Invoke(name);
        }
    }
}
