/*
 * Routes incoming match messages. Punches spawn a remote fist, audio samples go to
 * FFLAudioChatDLL, and ReceiveDamage events shrink the enemy health bar.
 */
using Assets.VideoChat;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MessagesDistributor : MonoBehaviour
{

    public Image indication;
    public PunchSpawner punchSpawner;

    public RectTransform quadLocal;
    public FFLVideoChatUnet _FFLVideoChatUnet = null;
    public FFLAudioChatDLL fflAudioChatDLL = null;

    public HPBar EnemyHP;

    void Start()
    {
        GameEventManager.Instance.Subscribe(GameEventType.ReceiveDamage, OnReceiveDamage);
    }
   
    public void ShowPunch(Vector2 coord)
    {
        // Passing false marks the fist as remote, so Fist tests it against the player's own face.
        punchSpawner.SpawnFist(coord, false);
    }

    public void PlayAudio(byte[] sample, bool isLast, int littleBlockNumber, int bigBlockNumber)
    {
        // Looked up on the first audio sample and reused after that.
        if (fflAudioChatDLL == null) fflAudioChatDLL = FindObjectOfType<FFLAudioChatDLL>();
        fflAudioChatDLL.ReceiveAudio(sample, isLast, littleBlockNumber, bigBlockNumber);
    }

    private void OnReceiveDamage(object sender, GameEventArgs args)
    {
        EnemyHP.CatchPunch();
    }

    void OnDestroy()
    {
        // Pairs with the subscription in Start so the event manager stops calling into a destroyed
        // object.
        GameEventManager.Instance.Unsubscribe(GameEventType.ReceiveDamage, OnReceiveDamage);
    }

}
