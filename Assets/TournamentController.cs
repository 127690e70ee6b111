/*
 * Builds the trophy shelf. Each enable fetches wins and losses from PlayfabManager and rebuilds
 * the shelf in the callback.
 */
using Assets.FFL.Scripts;
using FaceTrackerExample;
using UnityEngine;
using UnityEngine.UI;

public class TournamentController : MonoBehaviour
{
    public Glove[] gloves;
    public RectTransform shelves;
    public RectTransform belt1;
    public RectTransform belt2;

    public GameObject Belt1Grey;
    public GameObject Belt1Gold;
    public GameObject Belt2Grey;
    public GameObject Belt2Gold;


    private int _wins;
    private int _losses;


    public void OnEnable()
    {
        PlayfabManager.GetPlayerWins((wins, losses) =>
        {
            _wins = wins;
            _losses = losses;
            BuildTournament();
        });

    }

    public void BuildTournament()
    {
        // More than 9 wins turns belt 1 gold and slides the shelves 1434 units left.
        if (_wins > 9)
        {
            Belt1Grey.SetActive(false);
            Belt1Gold.SetActive(true);
            if (_wins > 27)
            {
            }

            shelves.anchoredPosition = new Vector2(-1434, 0);
        }
        else
        {
            shelves.anchoredPosition = new Vector2(0, 0);
        }

        // Wins are spent on gloves in array order, each glove taking up to its cost, and any glove
        // that receives a win is lit. For example, 3 wins with costs 1, 2, 2 gives the first two
        // gloves has values of 1 and 2 and leaves the third dark. The loop consumes _wins, so a
        // rebuild needs a fresh fetch.
        foreach (var glove in gloves)
        {
            if (_wins > 0)
            {
                for (int i = 0; i < glove.cost; i++)
                {
                    if (_wins > 0)
                    {
                        glove.has += 1;
                        _wins--;
                    }
                }
                glove.MakeGlove();
            }
        }
    }
}
