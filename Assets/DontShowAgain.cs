/*
 * Gates the tutorial behind a disclaimer. Pressing the disclaimer button stores a PlayerPrefs flag
 * of 1. On later runs, Start sees that flag and skips straight to the tutorial.
 */
using Assets.OBVOVAN.Scripts.Audio;
using UnityEngine;
using UnityEngine.UI;

public class DontShowAgain : MonoBehaviour
{
    public GameObject disclaimer;
    public GameObject mainMenu;
    public GameObject tutor;

    private Transform _tutorial;
    private Button _acceptButton;

    public void OnEnable()
    {
    }

    public void Start()
    {
        FFLGlobalAudio.inst.PlayMenu();
        // Looked up before the flag check because StartTutorial needs it on either path.
        _tutorial = transform.Find("Tutorial");
        transform.Find("Button/Button").GetComponent<Button>().onClick.AddListener(StartTutorial);
        // GetInt gives 0 for a missing key, so a first launch keeps the disclaimer visible.
        if (PlayerPrefs.GetInt("DontShowAgain") == 1)
        {
            StartTutorial();
        }
    }

    private void StartTutorial()
    {
        PlayerPrefs.SetInt("DontShowAgain", 1);
        _tutorial.gameObject.SetActive(true);
        transform.Find("Disclaimer").gameObject.SetActive(false);
        transform.Find("Button").gameObject.SetActive(false);

    }
}
