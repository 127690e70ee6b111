 
/// <summary>
/// Two static methods with empty bodies; calling either has no effect.
/// </summary>
public static class iOSCameraPermission
{
    public static void VerifyPermission(string gameObjectName, string callbackName, string showDialog)
    {
    }
    public static void OpenPermissionSettings()
    {
    }
}
