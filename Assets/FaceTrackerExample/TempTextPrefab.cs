/*
 * A component with no members of its own.
 */
using UnityEngine;

namespace FaceTrackerExample
{
    public class TempTextPrefab : MonoBehaviour
    {
    }
}
