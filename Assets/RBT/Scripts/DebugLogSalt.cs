/*
 * Passes a message straight to Unity's Debug.Log.
 */
using UnityEngine;

namespace Assets.RBT.Scripts
{
    public static class DebugLogSalt
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
