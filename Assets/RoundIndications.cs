/*
 * Shows the round start. Start runs a three-two-one countdown, one second per number. It then
 * shows the round text and starts a counter that rewrites it every second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoundIndications : MonoBehaviour
{
    public GameObject three, two, one;
    public bool doCount;
    [Multiline]
    public Text roundText;

    private IEnumerator StartRound()
    {
        roundText.gameObject.SetActive(false);

        three.SetActive(true);
        two.SetActive(false);
        one.SetActive(false);
        yield return new WaitForSeconds(1);

        three.SetActive(false);
        two.SetActive(true);
        one.SetActive(false);
        yield return new WaitForSeconds(1);

        three.SetActive(false);
        two.SetActive(false);
        one.SetActive(true);
        yield return new WaitForSeconds(1);
        one.SetActive(false);
        roundText.gameObject.SetActive(true);
        // StartCoroutine runs Timer up to its first wait at once, so the counter's first value
        // replaces this text in the same frame.
        roundText.text = "This is my test paragraph \n I'm learning \n bear with me";
        StartCoroutine(Timer());
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(StartRound());
    }

    public IEnumerator Timer()
    {
        string round = "Round \n";
        doCount = true;
        var i = 0;

        // For example, it shows Round, then 0, 1, 2 a second apart. doCount is checked after each
        // wait, so clearing it stops the counter within a second.
        do
        {
            this.roundText.text = round + i.ToString();
            yield return new WaitForSeconds(1);
            i++;
        }
        while (doCount);
        yield return null;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
