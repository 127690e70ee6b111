/*
 * Steps through three tutorial sprites loaded from Resources, using child UI elements found by
 * name. Start hooks up the buttons, hides both login buttons and shows the first image. Each press
 * of Next shows the following image, and reaching the last one swaps Next for the Facebook button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
    private Image _tutorialImage;
    private Button _nextButton;
    private Button _facebookButton;
    private Button _anonymousButton;
    private Sprite[] _tutorials = new Sprite[3];
    private int _idx; 
    // Use this for initialization
    void Start()
    {
        _tutorials[0] = Resources.Load<Sprite>("Tutorial/tut1");
        _tutorials[1] = Resources.Load<Sprite>("Tutorial/tut2");
        _tutorials[2] = Resources.Load<Sprite>("Tutorial/tut3");

        _tutorialImage = transform.Find("Image").GetComponent<Image>();
        _nextButton = transform.Find("NextButton").GetComponent<Button>();
        _facebookButton = transform.Find("FacebookButton").GetComponent<Button>();

        _nextButton.onClick.AddListener(SetTutorialImage);

        _anonymousButton = transform.Find("WithoutFacebookButton").GetComponent<Button>();
        _anonymousButton.onClick.AddListener(delegate
        {
            AnonymousRegistration.BegUserToUseFacebook(true);
        });
        _facebookButton.onClick.AddListener(delegate {
         FacebookLogin.Instance.Login();
        });

        // Both login buttons start hidden. Nothing in this class turns the anonymous button back
        // on.
        _facebookButton.gameObject.SetActive(false);
        _anonymousButton.gameObject.SetActive(false);
        // Shows tut1 and advances _idx to 1.
        SetTutorialImage();
    }

    /// <summary>
    /// Hides the parent panel and activates its sibling "MainMenu" under the grandparent.
    /// </summary>
    private void ShowFaceFrame() {
        transform.parent.gameObject.SetActive(false);
        transform.parent.parent.Find("MainMenu").gameObject.SetActive(true);
    }


    private void SetTutorialImage()
    {
        // Trace: Start shows index 0. The first Next press shows index 1. The second press shows
        // index 2, which equals Length - 1, so Next is hidden and Facebook is shown. Hiding Next
        // stops _idx from being used past 2.
        if (_idx == _tutorials.Length - 1)
        {
            _nextButton.gameObject.SetActive(false);
            _facebookButton.gameObject.SetActive(true);
        }
        _tutorialImage.sprite = _tutorials[_idx];
        _idx++;
    }
}
