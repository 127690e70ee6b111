/*
 * Shows progress in one trophy case. Gloves beyond the earned count are blacked out; a full case
 * instead shows a gold belt. Four level labels are set from the case number.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrophyCaseFiller : MonoBehaviour
{

	public void FillTrophyCase(int trophies, int belt)
	{
		if (trophies < TrophyCase.TrophiesPerCase)
		{
			// With 3 trophies, Glove4 through Glove9 turn black.
			for (var i = trophies + 1; i < TrophyCase.TrophiesPerCase; i++)
			{
				if (i == 0)
				{
					continue;
				}
				
				transform.Find("Glove" + i).GetComponent<Image>().color = Color.black;
			}
		}
		else
		{
			ShowBelt(belt);
		}
		
		// Case number 3 labels levels 9 to 12.
		SetLevelNumber(belt * 4);
	}

	private void ShowBelt(int belt)
	{
		transform.Find("BeltGrey").gameObject.SetActive(false);
		transform.Find("BeltGold").gameObject.SetActive(true);
		// Belt sprites repeat every ten cases: belt 11 loads "Images/Belt2".
		transform.Find("BeltGold").GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Belt" + (belt % 10 + 1));
	}

	private void SetLevelNumber(int level)
	{
		transform.Find("Level4/Text").GetComponent<Text>().text = "Level " + (level);
		transform.Find("Level3/Text").GetComponent<Text>().text = "Level " + (level - 1);
		transform.Find("Level2/Text").GetComponent<Text>().text = "Level " + (level - 2);
		transform.Find("Level1/Text").GetComponent<Text>().text = "Level " + (level - 3);
	}
}
