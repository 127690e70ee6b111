/*
 * Returns to the Menu scene, raising a Disconnect game event first so subscribers can react before
 * the scene is replaced.
 */
using Assets.FFL.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

namespace Assets.FFL.Scripts
{
    public class GlobalBack : MonoBehaviour
    {

        public void GoMenu()
        {
            GameEventManager.Instance.RaiseEvent(GameEventType.Disconnect, this, null);
            SceneManager.LoadScene("Menu");
        }

    }
}
