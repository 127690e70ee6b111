/*
 * Builds two leaderboard lists, global and friends, under the Leaderboard child and switches
 * between them. Start caches the scroll content areas and buttons, loads a row prefab, and asks
 * PlayfabLeaderBoard for both lists. Each callback fills its own content area with one row per
 * item. The two buttons flip which list, heading and button are visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoard : MonoBehaviour
{
    private Transform _leaderboard;
    private Transform _globalViewPort;
    private Transform _friendViewPort;
    private Button _friendButton;
    private Button _globalButton;
    private GameObject _leaderboardRow;

    private void Start()
    {
        _leaderboard = transform.Find("Leaderboard");
        _globalViewPort = _leaderboard.Find("GlobalScrollView/Viewport/Content");
        _friendViewPort = _leaderboard.Find("FriendScrollView/Viewport/Content");
        _friendButton = _leaderboard.Find("FriendButton").GetComponent<Button>();
        _globalButton = _leaderboard.Find("GlobalButton").GetComponent<Button>();
        // Loaded once and cloned for each entry; the path must exist under a Resources folder or
        // no rows can be created.
        _leaderboardRow = Resources.Load<GameObject>("UIPrefabs/LeaderBoardRow");

        _globalButton.onClick.AddListener(() => ToggleFriendGlobal(true));
        _friendButton.onClick.AddListener(() => ToggleFriendGlobal(false));

        PlayfabLeaderBoard.GetGlobalLeaderBoard(OnFetchGlobalLeaderBoard);
        PlayfabLeaderBoard.GetFriendLeaderBoard(OnFetchFriendLeaderBoard);
    }

    private void OnFetchGlobalLeaderBoard(List<LeaderBoardItem> items)
    {
        SetupLeaderBoard(items, _globalViewPort);
    }

    private void OnFetchFriendLeaderBoard(List<LeaderBoardItem> items)
    {
        SetupLeaderBoard(items, _friendViewPort);
    }

    private void SetupLeaderBoard(List<LeaderBoardItem> items, Transform viewport)
    {
        // Rows are added without clearing earlier ones, and an empty list adds nothing. With
        // worldPositionStays false, each row keeps the prefab's local layout inside the content
        // area.
        foreach (var item in items)
        {
            var row = Instantiate(_leaderboardRow);
            row.GetComponent<LeaderBoardRow>().Setup(item);
            row.transform.SetParent(viewport, false);
        }
    }

    private void ToggleFriendGlobal(bool isGlobal)
    {
        _leaderboard.Find("GlobalScrollView").gameObject.SetActive(isGlobal);
        _leaderboard.Find("FriendScrollView").gameObject.SetActive(!isGlobal);
        _leaderboard.Find("GlobalLeaderBoardText").gameObject.SetActive(isGlobal);
        _leaderboard.Find("FriendLeaderBoardText").gameObject.SetActive(!isGlobal);
        // Only the button for the hidden view stays visible; for example, true shows the global
        // list and the friend button.
        _globalButton.gameObject.SetActive(!isGlobal);
        _friendButton.gameObject.SetActive(isGlobal);
    }
}
