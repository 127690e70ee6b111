/*
 * Wires the child "Start" button to load the Menu scene. While this component is enabled it shows
 * the optional local video and hides the background.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class StartGame : MonoBehaviour
{
    public GameObject localVideo = null;
    public GameObject BackGround;

    private void Start()
    {
        transform.Find("Start").GetComponent<Button>().onClick.AddListener(delegate
        {
            SceneManager.LoadScene("Menu");
        });
    }
    public void OnEnable()
    {
        if (localVideo != null)
        {
            localVideo.SetActive(true);
        }
        // BackGround has no null check, so it must be assigned in the inspector.
        BackGround.SetActive(false);

    }
    public void OnDisable()
    {
        // Unity's bool conversion also treats a destroyed object as false.
        if (localVideo)
        {
            localVideo.SetActive(false);
        }
    }
}
