/*
 * Loads the row prefab, requests the player's fight records once at Start, and adds one row per
 * record under the scroll view's content.
 */
using UnityEngine;

public class FightRecordList : MonoBehaviour
{
    private Transform _fightRecord;
    private Transform _viewPort;

    private GameObject _fightRecordItem;

    private void Start()
    {
        _fightRecord = transform.Find("FightRecord");
        _viewPort = _fightRecord.Find("Table/ScrollView/Viewport/Content");

        _fightRecordItem = Resources.Load<GameObject>("UIPrefabs/FightRecordRow");

        PlayfabFightRecord.GetFightRecordsAsync(OnFightRecordsReceived);
    }

    private void OnFightRecordsReceived(System.Collections.Generic.List<FightRecord> records)
    {
        foreach (var record in records)
        {
            var item = Instantiate(_fightRecordItem);

            item.GetComponent<FightRecordRow>().Setup(record);

            // Passing false keeps the prefab's local layout values rather than preserving its
            // world position under the new parent.
            item.transform.SetParent(_viewPort, false);
        }
    }
}
