/*
 * Sends fists toward screen positions for both players. Punches received through GameEventManager
 * arrive as enemy punches, and local punches come in through direct calls to SpawnFist. Each call
 * records the target in a last-position field and picks a left or right fist from the sign of x.
 * The Set*StartPos methods place the fists in relation to the video scale and then call
 * SetPosStart.
 */
using Assets.OBVOVAN.Scripts;
using Assets.RBT.Scripts;
using System;
using UnityEngine;

public class PunchSpawner : MonoBehaviour {

    public GameObject[] fists;
    public Fist fistLeftEnemy;
    public Fist fistRightEnemy;
    public Fist fistLeftLocal;
    public Fist fistRightLocal;
    public Vector3 lastLocalPosEndFirst;
    public Vector3 lastEnemyPosEndFirst;

    /// <summary>
    /// Fixed depths given to fly targets: -90 for both sides.
    /// </summary>
    private float localZ = -90f;
    private float enemyZ = -90f;
    private void Start()
    {
        // Paired with Unsubscribe in OnDestroy, so the handler does not remain subscribed after
        // this object is gone.
        GameEventManager.Instance.Subscribe(GameEventType.ReceivePunch, OnPunchReceived);
    }


    private void OnPunchReceived(object sender, GameEventArgs args)
    {
        SpawnFist(new Vector2(args.X, args.Y), isLocal: false);
    }


	public void SetEnemyStartPos(Vector3 enemyVideoScale)
	{
		// Fists are placed at 40% of the scale's width to each side and 60% of its height below.
		// For example, a scale of (10, 8) gives (-4, -4.8) and (4, -4.8). Both fists keep
		// fistLeftEnemy's z.
		fistLeftEnemy.transform.localPosition = new Vector3(-enemyVideoScale.x * 0.4f, -enemyVideoScale.y * 0.6f, fistLeftEnemy.transform.localPosition.z);
		fistLeftEnemy.SetPosStart();
		fistRightEnemy.transform.localPosition = new Vector3(enemyVideoScale.x * 0.4f, -enemyVideoScale.y * 0.6f, fistLeftEnemy.transform.localPosition.z);
		fistRightEnemy.SetPosStart();
	}

	public void SetLocalStartPos(Vector3 localVideoScale)
	{
		DebugLogSalt.Log("localVideoScale " + localVideoScale);

		// On iPhone the local fists are placed above the centre (positive y), and on other
		// platforms below it. In both cases the left local fist sits at +x and the right one at
		// -x.
		if (Application.platform == RuntimePlatform.IPhonePlayer)    
		{
			fistLeftLocal.transform.localPosition = new Vector3(localVideoScale.x * 0.4f, localVideoScale.y * 0.6f, fistLeftEnemy.transform.localPosition.z);
			fistLeftLocal.SetPosStart();
			fistRightLocal.transform.localPosition = new Vector3(-localVideoScale.x * 0.4f, localVideoScale.y * 0.6f, fistLeftEnemy.transform.localPosition.z);
			fistRightLocal.SetPosStart();
		}
		else
		{
			fistLeftLocal.transform.localPosition = new Vector3(localVideoScale.x * 0.4f, -localVideoScale.y * 0.6f, fistLeftEnemy.transform.localPosition.z);
			fistLeftLocal.SetPosStart();
			fistRightLocal.transform.localPosition = new Vector3(-localVideoScale.x * 0.4f, -localVideoScale.y * 0.6f, fistLeftEnemy.transform.localPosition.z);
			fistRightLocal.SetPosStart();
		}
	
	}

    public void SpawnFist(Vector2 pos, bool isLocal)
    {
        Vector3 target = new Vector3();
        if (isLocal)
        {
            target = new Vector3(pos.x, pos.y, localZ);
            lastLocalPosEndFirst = target;
        }
        else
        {
            target = new Vector3(pos.x, pos.y, enemyZ);
            lastEnemyPosEndFirst = target;
        }

        Fist fist;
        // A positive x picks a right fist, and zero or a negative x picks a left one. When isLocal
        // is true the enemy fists are flown, and when it is false the local fists are.
        if (pos.x > 0)
        {
            if (isLocal)
                fist = fistRightEnemy;
            else
                fist = fistRightLocal;
        }
        else
        {
            if (isLocal)
                fist = fistLeftEnemy;
            else
                fist = fistLeftLocal;
        }

        // isLocal is passed on to Fly along with the target, whose z comes from localZ or enemyZ.
        fist.Fly(target, isLocal);
    }
    private void OnDestroy()
    {
        GameEventManager.Instance.Unsubscribe(GameEventType.ReceivePunch, OnPunchReceived);
    }
}
