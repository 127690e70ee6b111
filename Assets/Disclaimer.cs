/*
 * Shows the disclaimer screen and swaps its logo for the tutorial once its button is pressed;
 * Start also begins the menu music.
 */
using Assets.OBVOVAN.Scripts.Audio;
using UnityEngine;
using UnityEngine.UI;

public class Disclaimer : MonoBehaviour
{
    private static Disclaimer _instance;

    private void Start()
    {
        _instance = this;

        transform.Find("Disclaimer/Button/Button").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.Find("Disclaimer/Tutorial").gameObject.SetActive(true);

            transform.Find("Disclaimer/Logo").gameObject.SetActive(false);
        });

        FFLGlobalAudio.inst.PlayMenu();
    }

    /// <summary>
    /// Reaches the scene through _instance, so calling it before Start has run throws.
    /// </summary>
    public static void ShowDisclaimer()
    {
        _instance.transform.Find("Background/BigLogo").gameObject.SetActive(false);
        _instance.transform.Find("Disclaimer").gameObject.SetActive(true);
    }

    private void DeleteAllPlayerPrefs()
    {
        Debug.LogError("DELETING PLAYER PREFS");
        PlayerPrefs.DeleteAll();
    }
}
