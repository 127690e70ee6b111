/*
 * Shows the end-of-fight results panel. Awake caches the score panel and wires the close and share
 * buttons. Each enable requests both avatars asynchronously; half a second later it fills in
 * result text, sound, background sprite, scores and names from PlayfabManager. Closing the panel
 * or finishing a share hides it and shows the trophy case on the same object, which scrolls only
 * when the close button was used.
 */
using Assets.OBVOVAN.Scripts.Audio;
using Facebook.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.FFL.Scripts
{
    public class FinalFightMenu : MonoBehaviour
    {
        public Text winOrlooseText;
        public Versus versus;
        public RoundInfo infoEndRaund;
        public Button buttonShare;
        public static Transform ScorePanel;
        public Button CloseButton;
        public Text ForfeitText;

        private Image _backgroundImage;
        public static FinalFightMenu Instance;

        void Awake()
        {
            // The static Instance and ScorePanel point at the most recently awakened menu; a later
            // instance replaces them.
            Instance = this;
            ScorePanel = transform.Find("PanelGameScore");
            _backgroundImage = ScorePanel.GetComponent<Image>();
            // The share button is wired only inside this check, so it does nothing when
            // CloseButton is unassigned.
            if (CloseButton != null)
            {
            CloseButton.onClick.AddListener(() =>
            {
                DestroyThisWindow(true);

            });
            buttonShare.onClick.AddListener(Share);

            }
        }

        void Start()
        {
        }

        public void OnEnable()
        {
            // Avatar requests are asynchronous; the setters run whenever the pictures arrive,
            // which may be before or after DelayedEnable.
            if (!String.IsNullOrEmpty(PlayfabManager.Instance.OpponentFacebookId))
            {
                FacebookLogin.GetProfilePic(PlayfabManager.Instance.OpponentFacebookId, SetEnemyAvatar);
            }
            if (FB.IsLoggedIn)
            {
                FacebookLogin.GetMyProfilePic(SetMyAvatar);
            }
            Invoke("DelayedEnable", .5f);
        }

        void DelayedEnable()
        {

            Transform PanelGameScore = transform.Find("PanelGameScore");
            // With ShowWinScreen false, nothing is updated: no text, sound, sprite or scores are
            // set.
            if (!PlayfabManager.Instance.ShowWinScreen)
            {
                return;
            }
            if (PlayfabManager.Instance.LastFightResult == FightResult.Win)
            {
                // The forfeit flag is cleared as soon as it is shown, so the notice appears for
                // one win only.
                if (PlayfabManager.Instance.EnemyDidForfeit)
                {
                    PlayfabManager.Instance.EnemyDidForfeit = false;
                    ForfeitText.gameObject.SetActive(true);
                }
                winOrlooseText.text = "YOU WIN!";
                FFLGlobalAudio.inst.PlayWin();
                // Sprites load by name from a Resources folder; Resources.Load returns null when
                // no asset has that name.
                PanelGameScore.GetComponent<Image>().sprite = Resources.Load<Sprite>("VictoryScreen");
            }
            else if (PlayfabManager.Instance.LastFightResult == FightResult.Lose)
            {
                FFLGlobalAudio.inst.PlayLoose();
                winOrlooseText.text = "YOU LOSE!";
                PanelGameScore.GetComponent<Image>().sprite = Resources.Load<Sprite>("DefeatScreen");
            }
            else
            {
                // Any result other than Win or Lose falls here and is shown as a draw with the
                // losing sound.
                FFLGlobalAudio.inst.PlayLoose();
                winOrlooseText.text = "IT'S A DRAW!";
                PanelGameScore.GetComponent<Image>().sprite = Resources.Load<Sprite>("DrawScreen");
            }
            PanelGameScore.gameObject.SetActive(true);
            // LastRound.Wins becomes the player's score and LastRound.Losses the opponent's.
            versus.myPoints.text = PlayfabManager.Instance.LastRound.Wins.ToString();
            versus.opponentsPoints.text = PlayfabManager.Instance.LastRound.Losses.ToString();
            versus.myName.text = PlayfabManager.Instance.PlayerName;
            // The opponent name arrives through a callback, so it can appear after the rest of the
            // panel.
            PlayfabManager.GetPlayerName(name => versus.opponentsName.text = name, PlayfabManager.Instance.OpponentPlafabId);
        }

        void SetMyAvatar(Sprite avatar)
        {
            versus.me.sprite = avatar;
        }

        void SetEnemyAvatar(Sprite avatar)
        {
            versus.opponent.sprite = avatar;
        }

        public void DestroyThisWindow(bool autoScroll)
        {
            // Requires a TrophyCase on the same GameObject; autoScroll is true from the close
            // button and false after sharing.
            GetComponent<TrophyCase>().ShowTrophyCase(autoScroll);
            ScorePanel.gameObject.SetActive(false);
        }

        public void Share()
        {
           FB.ShareLink(new Uri("https://www.game.example"),
            "Face Fight Live",
            "Download This Awesome Game FACE FIGHT LIVE, I Challenge YOU",
            new Uri("http://i.imgur.com/j4M7vCO.jpg"),
            ShareCallback);

        }

        public void ShareCallback(IResult result)
        {
            if (result.Cancelled)
            {
                Debug.Log("Facebook Share cancelled");
            }
            else if (!String.IsNullOrEmpty(result.Error))
            {
                Debug.Log("Facebook Share error");
            }
            else if (!String.IsNullOrEmpty(result.RawResult))
            {
                Debug.Log("Facebook Share good");
            }
            // Runs for cancel, error and success alike, so the panel closes whenever the share
            // dialog returns.
            DestroyThisWindow(false);
        }
    }
}
