/*
 * Turns a tap on the screen into a punch at the matching spot in the enemy camera's view. The tap
 * is mapped into that camera's orthographic units, sent to the opponent and spawned locally, and
 * further taps are blocked for half a second.
 */
using Assets.FFL.Scripts;
using FaceTrackerExample;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CoordNavigator : MonoBehaviour, IPointerDownHandler {

    public Levers levers;

    public bool canHit;

    public PunchSpawner punchSpawner;
    public RectTransform quadLocal;
    public FindEnemyFace findEnemyFace;

	public void Start()
    {
        punchSpawner = FindObjectOfType<PunchSpawner>();
        findEnemyFace = FindObjectOfType<FindEnemyFace>();
        canHit = true;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Taps are ignored during the cooldown and whenever no round is running.
        if (!canHit || !RoundController.Instance.IsRoundActive) { return; }

        // Moves the origin to the centre of the band from 36% to 100% of screen height; on a
        // 1000x2000 screen, a tap at (750, 1500) gives localX 250 and localY 1500-640-720 = 140.
        var localX = (int)(eventData.pressPosition.x - Screen.width * 0.5f);
        var localY = (int)((eventData.pressPosition.y - Screen.height * 0.64f * 0.5f - Screen.height * 0.36f));

        float screenX = Screen.width * 0.5f;
        float screenY = Screen.height * 0.64f * 0.5f;

        // Dividing by the band's height/width ratio scales x by its aspect, e.g. 250/500 * size 5
        // / 1.28 ≈ 1.95.
        var localXFloat = (localX / screenX) * findEnemyFace.textureCameraEnemy.orthographicSize 
            / (((Screen.height) * 0.64f) / Screen.width);

        var localYFloat = (localY / screenY) * findEnemyFace.textureCameraEnemy.orthographicSize;

        PhotonVideoStreamer.Instance.SendPunch(localXFloat, localYFloat);
        canHit = false;

        ShowLocalPunch(new Vector2(localXFloat, localYFloat));

        StartCoroutine(IEnumWaitNextHit());
    }

    public void ShowLocalPunch(Vector2 coord)
    {

        punchSpawner.SpawnFist(coord, true);
    }

    public IEnumerator IEnumWaitNextHit()
    {
        yield return new WaitForSeconds(0.5f);
        canHit = true;
    }
}
