/*
 * Runs a fight made of rounds in the match scene. Once players are matched, it starts the first
 * round after two seconds and passes hits on to the local HP bar and the opponent. After each
 * round it either resets for the next one or, once GlobalParams.Rounds reaches 3, reports the
 * result to PlayFab, stores a round summary, raises a disconnect event and loads the Menu scene a
 * second later. An opponent's forfeit takes the same exit as a win.
 */
using Assets.FFL.Scripts;
using Assets.OBVOVAN.Scripts.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FaceTrackerExample
{
    /// <summary>
    /// Управление всеми сущностями
    /// </summary>
    public class EventManager : MonoBehaviour
    {

        /// <summary>
        /// Set in Awake so other scripts can reach this scene's instance.
        /// </summary>
        public static EventManager inst;

        /// <summary>
        /// ID врага
        /// </summary>
        public static string enemyID;

        /// <summary>
        /// Свой FFL лицо
        /// </summary>
        public FFLFace localFFLFace;

        public FindFaceLocal findFaceLocal;

        public static bool serverCanStart;
        public static bool clientCanStart;

        public GameObject panelLoader;
        public Transform localParent;
        public Transform enemyParent;

        public HPBar localHPbar;
        
        public Text textOnLoader;

        public GlobalBack globalBack;

        public bool thisFightEnd;

        public void Awake()
        {
            inst = this;
        }


        public void Start()
        {
            // The subscription is dropped in OnDestroy, so the event source does not keep calling
            // this object after the scene is gone.
            GameEventManager.Instance.Subscribe(GameEventType.PlayersMatched, OnPlayersMatched);

            // The round counter starts from zero each time this scene starts.
            GlobalParams.Rounds = 0;
        }

        private void OnPlayersMatched(object sender, GameEventArgs args) {
            // Invoke finds the method by its name, so renaming StartRound breaks this call without
            // a compile error.
            Invoke("StartRound", 2f);
        }

        private void OnDestroy() {
            GameEventManager.Instance.Unsubscribe(GameEventType.PlayersMatched, OnPlayersMatched);
        }
        

        ///////////////////////////////////////////////////////////// ПЕРЕДАЧА ПАРАМЕТРОВ

        public void SendVideoInfo(int width, int height, int angel, string numberRoom)
        {
            StartCoroutine(IEnumSendVideoInfo(width, height, angel, numberRoom));
        }

        /// <summary>
        /// Waits two seconds, then fills a VideoInfo with the numbers converted to strings and the
        /// room as given.
        /// </summary>
        public IEnumerator IEnumSendVideoInfo(int width, int height, int angel, string numberRoom)
        {
            yield return new WaitForSeconds(2f);

            VideoInfo videoInfo = new VideoInfo();
            videoInfo.width = width.ToString();
            videoInfo.height = height.ToString();
            videoInfo.angel = angel.ToString();
            videoInfo.randomRoom = numberRoom;
        }

        public void Hit()
        {
            // Damage is applied and reported only while a round runs and an HP bar is assigned;
            // Unity's bool check also treats a destroyed bar as missing.
            if(localHPbar && RoundController.Instance.IsRoundActive)
            {
                localHPbar.CatchPunch();
                PhotonVideoStreamer.Instance.SendDamage();
            }
        }

        public void EndRound()
        {
            FFLGlobalAudio.inst.StopPlay();
            RoundController.Instance.StopRoundTime();
        }      

        public void StopRound()
        {
            // When it returns false, IsLastRound also resets RoundController, so this check must
            // run before StartRound.
            if(!IsLastRound())
            {
                // StartRound hides the loader but starts a round itself only while
                // GlobalParams.Rounds is still 0.
                StartRound();
            }
            else
            {
                PlayfabManager.Instance.ReportFightResult(LastFightResult(), RoundController.Instance.countWin, RoundController.Instance.countLoss);
                PlayfabManager.Instance.LastRound = new RoundInfo(
                    LastFightResult(), 
                    RoundController.Instance.countWin, 
                    RoundController.Instance.countLoss,
                    EventManager.enemyID,
                    GlobalParams.MyGSID
                );
                GameEventManager.Instance.RaiseEvent(GameEventType.Disconnect, this, null);
                Invoke("LoadMenu", 1f);
            }
        }

        /// <summary>
        /// Опонент сдался
        /// </summary>
        public void ForfeitGame()
        {
            // The score is at least 1: 0 wins report 1 and 3 wins report 3, while losses are
            // reported as 0.
            var score = RoundController.Instance.countWin <= 0 ? 1 : RoundController.Instance.countWin;
            PlayfabManager.Instance.ReportFightResult(FightResult.Win, score, 0);
            PlayfabManager.Instance.EnemyDidForfeit = true;
            PlayfabManager.Instance.LastRound = new RoundInfo(FightResult.Win, score, 0, EventManager.enemyID, GlobalParams.MyGSID);
            GameEventManager.Instance.RaiseEvent(GameEventType.Disconnect, this, null);
            Invoke("LoadMenu", 1f);
        }

        private void LoadMenu() {
            SceneManager.LoadScene("Menu");
        }

        /// <summary>
        /// Если количество раундов >=3 то останавливаем файт, иначе сбрасываем раунд
        /// </summary>
        /// <returns></returns>
        public bool IsLastRound()
        {
            // Rounds 0, 1 and 2 are not the last and reset RoundController as a side effect; 3 or
            // more end the fight.
            if(GlobalParams.Rounds < 3)
            {
                RoundController.Instance.Reset();
                return false;
            }
            else
            {
                return true;
            }
        }

        private FightResult LastFightResult() {
            // Equal counts give Draw, e.g. 1–1; otherwise the larger side wins, e.g. 2–1 is Win.
            if(RoundController.Instance.countWin == RoundController.Instance.countLoss) {
                return FightResult.Draw;
            }

            return RoundController.Instance.countWin > RoundController.Instance.countLoss ? FightResult.Win : FightResult.Lose;
        }

        private void StartRound()
        {
            // The loader panel is optional.
            if(panelLoader != null)
            {
                panelLoader.SetActive(false);
            }

            if(GlobalParams.Rounds == 0)
            {
                RoundController.Instance.StartNewRound();
            }
            
        }
    }
}
