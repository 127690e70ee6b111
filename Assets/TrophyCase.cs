/*
 * Loads the player's wins and losses, then builds one trophy-case prefab per ten wins inside a
 * scroll view. Cases are added from the highest down, alternating between two prefab looks.
 * ShowTrophyCase reveals the panel and either jumps to the top or animates up from the bottom.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TrophyCase : MonoBehaviour
{
	private Transform _content;
	private Transform _case1;
	private Transform _case2;

	private int _wins;
	private int _losses;

	/// <summary>
	/// Wins per case; TrophyCaseFiller also uses it to decide when a case is full.
	/// </summary>
	public const int TrophiesPerCase = 10;
	private ScrollRect _scrollRect;
	public float ScrollSpeed;

	private void Start()
	{
		_content = transform.Find("TrophyCase/ScrollView/Viewport/Content");
		_case1 = Resources.Load<Transform>("UIPrefabs/TrophyCase1");
		_case2 = Resources.Load<Transform>("UIPrefabs/TrophyCase2");

		_scrollRect = transform.Find("TrophyCase/ScrollView").GetComponent<ScrollRect>();
		
		PlayfabManager.GetPlayerWins((wins, losses)  =>
		{
			_wins = wins;
			_losses = losses;
			// Cases are built only when the wins arrive, so they appear after the asynchronous
			// fetch.
			SetupTrophyCases();
		});		
	}

	public void ShowTrophyCase(bool autoScroll)
	{
		transform.Find("TrophyCase").gameObject.SetActive(true);

		if (autoScroll)
		{
			_scrollRect.verticalScrollbar.value = 0;
			StartCoroutine(ScrollToTop());
		}
		else
		{
			_scrollRect.verticalScrollbar.value = 1;
		}
	}

	private void SetupTrophyCases()
	{
		var remainder = _wins % TrophiesPerCase;
		
		// Index of the topmost case. For 23 wins, remainder 3 gives case 2; for 20 wins, remainder
		// 0 gives 20/10-1 = 1; for 0 wins, -1 is clamped to 0.
		var highestCase = _wins / TrophiesPerCase - (remainder == 0 ? 1 : 0);
		highestCase = highestCase != -1 ? highestCase : 0;
		
		for (var i = highestCase; i > -1; i--)
		{
			var newTrophyCase = Instantiate(i % 2 != 0 ? _case2 : _case1);
			newTrophyCase.SetParent(_content, false);

			var trophies = i != highestCase ? TrophiesPerCase : remainder;

			// A zero remainder on a case above 0 means that case is full, and so does exactly ten
			// wins in case 0. Zero wins leaves one empty case.
			if (trophies == 0 && highestCase != 0 || (highestCase == 0 && _wins == TrophiesPerCase))
			{
				trophies = TrophiesPerCase;
			}
			
			newTrophyCase.GetComponent<TrophyCaseFiller>().FillTrophyCase(trophies, i + 1);
		}
	}

	private IEnumerator ScrollToTop()
	{
		while (_scrollRect.verticalScrollbar.value < 1)
		{
			// The target of 1.1 lies past the scrollbar's 0–1 range, so the value reaches 1 and
			// the loop ends.
			_scrollRect.verticalScrollbar.value = Mathf.Lerp(_scrollRect.verticalScrollbar.value, 1.1f, Time.deltaTime * ScrollSpeed);
			yield return null;
		}
	}
}
