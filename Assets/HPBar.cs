using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Health bar that shrinks a mask width one punch at a time.
/// </summary>
public class HPBar : MonoBehaviour
{
    public RectTransform mask;
    private int punchesToDeath;
    public int punchesLeft;
    private float startWidth;
    public int width;
    public bool isLocalHP;

    public void Start()
    {
        punchesToDeath = FaceTrackerExample.GlobalParams.punchesToDeath;

        punchesLeft = punchesToDeath;
        // The starting mask width sets the scale. Each punch removes startWidth / punchesToDeath.
        startWidth = mask.sizeDelta.x;
    }

    public void CatchPunch()
    {
        // A punch is counted only while both the width and the count are above zero, so a punch
        // that lands while the last one still shrinks the bar ends the round.
        if (mask.sizeDelta.x > 0 && punchesLeft>0)
        {
            punchesLeft--;
            StartCoroutine(ShrinkHealthBar());
        }
        else
        {
            PhotonVideoStreamer.Instance.EndRound();
        }

    }

    public IEnumerator ShrinkHealthBar()
    {

        var currentWidth = mask.sizeDelta.x;
        float time = 0f;
        while (time < 0.2f)
        {
            // Lerps from the width for punchesLeft+1 down to punchesLeft. For example, 10 punches
            // and width 500 gives 250→200 when punchesLeft goes from 5 to 4.
            var newSize = new Vector2(Mathf.Lerp((punchesLeft + 1) / ((float)punchesToDeath) *startWidth, (float)punchesLeft / punchesToDeath *startWidth, time / 0.2f), mask.sizeDelta.y);
            mask.sizeDelta = newSize;
            time += Time.deltaTime;
            yield return null;
        }
        // The final width is snapped, because the loop can exit before reaching it.
        currentWidth = startWidth* punchesLeft / punchesToDeath;
        mask.sizeDelta = new Vector2(currentWidth, mask.sizeDelta.y);
    }

    /// <summary>
    /// Resets the width to the inspector value, then re-reads the punch count through Start.
    /// </summary>
    public void Refresh()
    {
        mask.sizeDelta = new Vector2(width, mask.sizeDelta.y);
        Start();
    }
}
