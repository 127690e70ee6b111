/*
 * Runs the first-run naming flow: a panel offering Facebook or anonymous login, and a dialog where
 * the player picks a display name that must pass a length and word-list check. Start wires all
 * three buttons, and each success path ends in ShowFaceFrame, which swaps the disclaimer for the
 * main menu and closes both overlays. The static show methods reach the scene through _instance,
 * so they only work once Start has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnonymousRegistration : MonoBehaviour
{
    private static AnonymousRegistration _instance;

    private Button _button;

    /// <summary>
    /// Entries are matched as case-sensitive substrings, so a name such as "shell" is rejected
    /// because it contains "hell".
    /// </summary>
    private List<string> _badWords = new List<string>() { "anal", "anus", "arse", "ass", "ballsack", "balls", "bastard", "bitch", "biatch", "blowjob", "blow job", "bollock", "bollok", "boner", "boob", "bugger", "butt", "buttplug", "clitoris", "cock", "cunt", "damn", "dick", "dildo", "dyke", "fag", "feck", "fellate", "fellatio", "felching", "fuck", "f u c k", "fudgepacker", "fudge packer", "flange", "Goddamn", "God damn", "hell", "homo", "jerk", "jizz", "knobend", "knob end", "labia", "muff", "nigger", "nigga", "penis", "piss", "poop", "prick", "pube", "pussy", "queer", "scrotum", "sex", "shit", "s hit", "sh1t", "slut", "smegma", "spunk", "tosser", "turd", "twat", "vagina", "wank", "whore" };

    private void Start()
    {
        _instance = this;

        _button = transform.Find("AnonymousDialog/RegisterButton").GetComponent<Button>();

        _button.onClick.AddListener(() =>
        {
            string nameField = transform.Find("AnonymousDialog/NameField").GetComponent<InputField>().text;

            if (IsValidName(nameField))
            {
                // The button is disabled before the request so repeat clicks can't send a second
                // name change while the first is pending; nothing in this class turns it back on.
                _button.interactable = false;

                PlayfabLogin.SetPlayerDisplayName(nameField, true, () =>
                {
                    ShowFaceFrame();
                });
            }
            else
            {
                // A rejected name is cleared and the error text is shown; this class never hides
                // the error text again.
                transform.Find("AnonymousDialog/NameField").GetComponent<InputField>().text = string.Empty;

                transform.Find("AnonymousDialog/ErrorText").GetComponent<Text>().gameObject.SetActive(true);
            }
        });

        transform.Find("PleaseUseFacebook/FacebookButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            FacebookLogin.Instance.Login();
            BegUserToUseFacebook(false);
        });

        transform.Find("PleaseUseFacebook/AnonymousButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            PlayfabLogin.LoginAnonymously(() =>
            {
                ShowFaceFrame();
            });
        });
    }

    private void ShowFaceFrame()
    {
        transform.Find("Disclaimer").gameObject.SetActive(false);
        transform.Find("MainMenu").gameObject.SetActive(true);

        ShowNameDialog(false);
    }

    public static void ShowNameDialog(bool show)
    {
        // The shade panel is shared with the Facebook prompt, so the prompt is closed first;
        // setting the shade afterwards stops that call from hiding a shade this call wants shown.
        BegUserToUseFacebook(false);

        _instance.transform.Find("ShadePanel").gameObject.SetActive(show);
        _instance.transform.Find("AnonymousDialog").gameObject.SetActive(show);
    }

    public static void BegUserToUseFacebook(bool show)
    {
        _instance.transform.Find("ShadePanel").gameObject.SetActive(show);
        _instance.transform.Find("PleaseUseFacebook").gameObject.SetActive(show);
    }

    private bool IsValidName(string name)
    {
        // A name needs at least four characters: "Bob" (length 3) fails, and "Bobby" passes unless
        // it contains a listed word.
        if (name.Length > 3 && !ContainsProfanity(name))
        {
            return true;
        }
        return false;
    }

    private bool ContainsProfanity(string name)
    {
        foreach (string badWord in _badWords)
        {
            if (name.Contains(badWord))
            {
                return true;
            }
        }
        return false;
    }
}
