/*
 * Static game settings and state shared by all scripts; RoundController adds one to Rounds each
 * time a round starts.
 */
using UnityEngine;

namespace FaceTrackerExample
{
    public static class GlobalParams
    {
        public static GameObject loader;

        public static float sizeBam = 1f;

        public static int punchesToDeath = 10;

        public static int Rounds;

        public static string MyGSID;

        public static bool useAutoHit = true;

        public static float volumeSound = 1f;

        public static float timeSend = 0.05f;
    }
}
