using Assets.OBVOVAN.Scripts.Audio;
using FaceTrackerExample;
using UnityEngine;

/// <summary>
/// Starts and ends the rounds of a fight and counts the rounds each side won.
/// </summary>
public class RoundController : MonoBehaviour
{
    public static RoundController Instance;

    public HPBar localHP;
    public HPBar enemyHP;

    public int countWin;
    public int countLoss;

    public bool IsRoundActive { get; private set; }

    public void Awake()
    {
        Instance = this;
        GameEventManager.Instance.Subscribe(GameEventType.EndRound, OnEndRound);
        GameEventManager.Instance.Subscribe(GameEventType.StartRound, OnStartRound);
    }

    public void StartNewRound()
    {
        GlobalParams.Rounds++;
        IsRoundActive = true;
        Reset();
        FFLGlobalAudio.inst.PlayFight();
        FFLGlobalAudio.inst.PlayRoundSound(GlobalParams.Rounds);
        FFLGlobalAudio.inst.PlayFightSound();
    }

    public void StopRoundTime()
    {
        IsRoundActive = false;
    }

    public void Reset()
    {
        localHP.Refresh();
        enemyHP.Refresh();
    }

    /// <summary>
    /// Both players send RoundOver, so only the first one of an active round counts. The loser is
    /// the side whose own bar ran out.
    /// </summary>
    private void OnEndRound(object sender, GameEventArgs args)
    {
        if (!IsRoundActive)
        {
            return;
        }
        if (localHP.punchesLeft <= 0)
        {
            countLoss++;
        }
        else
        {
            countWin++;
        }
        EventManager.inst.EndRound();
        EventManager.inst.StopRound();
    }

    private void OnStartRound(object sender, GameEventArgs args)
    {
        StartNewRound();
    }

    private void OnDestroy()
    {
        GameEventManager.Instance.Unsubscribe(GameEventType.EndRound, OnEndRound);
        GameEventManager.Instance.Unsubscribe(GameEventType.StartRound, OnStartRound);
    }
}
