/*
 * Cycles three tutorial images on the Tutorial panel. Tapping the panel or the next button
 * advances, hiding the button on the last image and closing the panel after it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuTutorial : MonoBehaviour
{
    private Image _tutorialImage;
    private Sprite[] _tutorials = new Sprite[3];
    private int _idx;
    private Transform _tutorial;
    private Button _nextButton;

    private void Start()
    {
        _tutorials[0] = Resources.Load<Sprite>("Tutorial/tut1");
        _tutorials[1] = Resources.Load<Sprite>("Tutorial/tut2");
        _tutorials[2] = Resources.Load<Sprite>("Tutorial/tut4");

        _tutorial = transform.Find("Tutorial");
        _nextButton = _tutorial.Find("NextButton").GetComponent<Button>();
        _tutorialImage = _tutorial.GetComponent<Image>();
        _tutorial.GetComponent<Button>().onClick.AddListener(OnNextImage);
        _nextButton.onClick.AddListener(OnNextImage);
        OnNextImage();
    }

    private void OnNextImage()
    {
        // Trace: Start shows image 0, and taps then show images 1 and 2, hiding NextButton on
        // image 2. The next tap hides the panel, shows the button again and resets the index, so
        // the code below sets image 0 and _idx 1 for the next opening.
        if(_idx == 3)
        {
            _tutorial.gameObject.SetActive(false);
            _idx = 0;
            _nextButton.gameObject.SetActive(true);
        }

        if(_idx == 2)
        {
            _nextButton.gameObject.SetActive(false);
        }

        _tutorialImage.sprite = _tutorials[_idx];
        _idx++;
    }
}
