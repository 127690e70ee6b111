/*
 * Fills one leaderboard row's four text fields from an item and colors all four red when the item
 * is the local player.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardRow : MonoBehaviour
{
    private Text _rank;
    private Text _name;
    private Text _wins;
    private Text _losses;

    private void Start()
    {
    }

    /// <summary>
    /// The lookups happen here and not in Start because LeaderBoard calls Setup right after
    /// Instantiate, before Start would run.
    /// </summary>
    public void Setup(LeaderBoardItem item)
    {
        _rank = transform.Find("Rank").GetComponent<Text>();
        _name = transform.Find("Name").GetComponent<Text>();
        _wins = transform.Find("Wins").GetComponent<Text>();
        _losses = transform.Find("Losses").GetComponent<Text>();

        _rank.text = item.Rank;
        _name.text = item.Name;
        _wins.text = item.Wins;
        _losses.text = item.Losses;

        if (item.IsMe)
        {
            ColorTextRed();
        }
    }

    private void ColorTextRed()
    {
        var texts = new Text[] { _rank, _name, _wins, _losses };
        foreach (var text in texts)
        {
            text.color = Color.red;
        }
    }
}
