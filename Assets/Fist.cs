/*
 * Animates one punch. Fly records the target and runs a coroutine that swings the fist from its
 * start pose to the target, tests for a hit there, then pulls it back. A local fist is tested
 * against the enemy face. A remote fist is tested against the player's own face and also raises
 * the Hit event. Both kinds spawn the impact effect through BamController. The start pose comes
 * from SetPosStart or the inspector and is needed before Fly.
 */
using Assets.FFL.Scripts;
using Assets.OBVOVAN.Scripts.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fist : MonoBehaviour
{
    public bool _isLocal = false;
    private int randomMin;
    private float z = -200;
    private int randomMax = 5;
    public Vector3 startPosition;
    public Vector3 startScale;
    public Vector3 finalPosition;
    public Vector3 finalScale;

    public void Fly(Vector3 pos, bool isLocal)
    {
        finalPosition = pos;
        _isLocal = isLocal;
        StartCoroutine(FlyTo());
    }

    IEnumerator FlyTo()
    {

        // At impact the fist is 70 percent of its start scale.
        finalScale = startScale*.7f;

        float time = 0;
        float timeFly = 0.4f;
        var factorX = 80;
        // The outbound leg lasts 0.4 s with t squared easing, so it starts slow and speeds up.
        // Unity's Lerp and Slerp clamp t, so a t past 1 on the last frame still gives the end
        // values.
        while (time < timeFly)
        {
            time += Time.deltaTime;
            var t = time / timeFly;
            var stPos = gameObject.transform.localPosition;
            // The sideways bow points away from the centre: it is added right of x = 0 and
            // subtracted otherwise. For example, at time 0.1 s, t = 0.25, the path is 0.0625
            // along, and radX = Lerp(0, 80, 0.5) = 40 units.
            if (stPos.x > 0)
            {
                if (time < timeFly / 2f)
                {
                    var radX = Mathf.Lerp(0, factorX, time / (timeFly / 2));
                    gameObject.transform.localPosition = Vector3.Slerp(startPosition, finalPosition, t * t);
                    gameObject.transform.localScale = Vector3.Slerp(startScale, finalScale, t * t);
                    gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x + radX,
                        gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
                }
                else
                {
                    // The second half shrinks the offset from 80 back to 0, so the fist meets the
                    // target with no sideways shift.
                    var radX = Mathf.Lerp(factorX, 0, (time - timeFly / 2) / (timeFly / 2));
                    gameObject.transform.localPosition = Vector3.Slerp(startPosition, finalPosition, t * t);
                    gameObject.transform.localScale = Vector3.Slerp(startScale, finalScale, t * t);
                    gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x + radX,
                        gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
                }
            }
            else
            {
                if (time < timeFly / 2f)
                {
                    var radX = Mathf.Lerp(0, factorX, time / (timeFly / 2));
                    gameObject.transform.localPosition = Vector3.Slerp(startPosition, finalPosition, t * t);
                    gameObject.transform.localScale = Vector3.Slerp(startScale, finalScale, t * t);
                    gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x - radX,
                        gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
                }
                else
                {
                    var radX = Mathf.Lerp(factorX, 0, (time - timeFly / 2) / (timeFly / 2));
                    gameObject.transform.localPosition = Vector3.Slerp(startPosition, finalPosition, t * t);
                    gameObject.transform.localScale = Vector3.Slerp(startScale, finalScale, t * t);
                    gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x - radX,
                        gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
                }
            }
            yield return null;
        }
        // Snapping to the exact target removes leftover offset before the hit test, which uses
        // finalPosition rather than the drawn position.
        gameObject.transform.localPosition = finalPosition;
        gameObject.transform.localScale = finalScale;

        if (_isLocal)
        {
            if (FaceTrackerExample.FindEnemyFace.inst.CheckEnemyFace(finalPosition))
            {
                BamController.inst.GoBum(finalPosition, _isLocal, this);
            }
        }
        else
        {
            if (FaceTrackerExample.FFLFace.inst.CheckCollision(finalPosition))
            {
                FaceTrackerExample.EventManager.inst.Hit();
                BamController.inst.GoBum(finalPosition, _isLocal, this);
            }
        }

        time = 0;
        timeFly = 0.4f;

        // The return leg is linear rather than eased and also takes 0.4 s.
        while (time < timeFly)
        {
            time += Time.deltaTime;
            var t = time / timeFly;
            gameObject.transform.localPosition = Vector3.Slerp(finalPosition, startPosition, t);
            gameObject.transform.localScale = Vector3.Slerp(finalScale, startScale, t);
            yield return null;
        }
        gameObject.transform.localPosition = startPosition;
        gameObject.transform.localScale = startScale;

        yield return null;
    }

    public void SetPosStart()
    {
        // Call this before Fly; it sets where the fist returns and the scale that the 70 percent
        // shrink is based on.
        startPosition = transform.localPosition;
        startScale = transform.localScale;
    }
}
