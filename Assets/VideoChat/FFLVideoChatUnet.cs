/*
 * Drives the periodic exchange of video frames and face data between FFLVideoChatDLL,
 * FindEnemyFace and PhotonVideoStreamer. Start registers this object as the streamer's video
 * source and subscribes to disconnects. About four seconds later, IEnumStart keeps the screen
 * awake and begins calling SendVideoFrame every GlobalParams.timeSend seconds. Received frames go
 * to FFLVideoChatDLL.ToVideo and received face data to FindEnemyFace.
 */
using FaceTrackerExample;
using UnityEngine;

namespace Assets.VideoChat
{
    public class FFLVideoChatUnet : MonoBehaviour
    {
        public GameObject remoteView;

        public int numberReceivers = 2;

        public FindEnemyFace findEnemyFace;

        public float timeWait;

        public void Start()
        {
            findEnemyFace = FindObjectOfType<FindEnemyFace>();
            StartCoroutine(IEnumStart());
            PhotonVideoStreamer.Instance.VideoSource = this;
            GameEventManager.Instance.Subscribe(GameEventType.Disconnect, OnDisconnect);
        }

        private void OnDisconnect(object sender, GameEventArgs args)
        {
            // Stops the repeated sends; nothing in this class restarts them.
            CancelInvoke("SendVideoFrame");
            print("OnDisconnect");
        }

        public System.Collections.IEnumerator IEnumStart()
        {
            yield return new WaitForSeconds(1f);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            yield return new WaitForSeconds(3f);
            InvokeRepeating("SendVideoFrame", 0f, GlobalParams.timeSend);
            yield return null;
        }

        public System.Collections.IEnumerator IEnumUpdate()
        {
            while (true)
            {
                yield return null;
            }
        }

        private void SendVideoFrame()
        {
            // FromVideo must run first so that videoPacket holds the current frame.
            FFLVideoChatDLL.inst.FromVideo();
            PhotonVideoStreamer.Instance.SendVideoFrame(FFLVideoChatDLL.inst.videoPacket);
        }

        public void ReceiveVideo(byte[] videoData)
        {
            FFLVideoChatDLL.inst.ToVideo(videoData);
        }

        public void ReceiveFace(short[] pointXFace, short[] pointYFace, bool isCanShowEnemyFace)
        {
            findEnemyFace.SetEnemyFace(pointXFace, pointYFace, isCanShowEnemyFace);
        }

        public void ReceiveFace(MinMaxXY minMaxXY, bool isCanShowEnemyFace)
        {
            findEnemyFace.SetEnemyFace(minMaxXY, isCanShowEnemyFace);
        }

        private void OnDestroy()
        {
            // Pairs with the Subscribe in Start.
            GameEventManager.Instance.Unsubscribe(GameEventType.Disconnect, OnDisconnect);
        }
    }
}
