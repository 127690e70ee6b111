/*
 * An empty component with no fields or behaviour of its own.
 */
using Assets.OBVOVAN.Scripts.Audio;
using FaceTrackerExample;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginRegister : MonoBehaviour
{
}
