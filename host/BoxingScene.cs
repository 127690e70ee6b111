/*
 * Builds the fight scene in code. The canvas gets two health bars, a face-not-found text, a
 * waiting loader, push-to-talk, a back button, two FPS counters and the between-round ad panels.
 * Then come the enemy video quad with its camera, the local video node, the face mesh, the fists
 * and the voice. The managers all sit on one Fight object, and each field set on them links a
 * component to a piece built earlier, so those pieces must exist before the manager that takes
 * them. Quad makes the meshes and HealthBar the 500-wide bars.
 */
using Assets.FFL.Scripts;
using Assets.OBVOVAN.Scripts.Audio;
using Assets.VideoChat;
using FaceTrackerExample;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Each video's size in the units of the punches: a picture pixel is one unit, so the enemy
    /// camera's half height is half the picture.
    /// </summary>
    private static readonly Vector3 VideoScale = new Vector3(128, 128, 1);

    /// <summary>
    /// The fight: both videos, the face mesh, the fists, the health bars, the ads between rounds
    /// and the managers of the fight.
    /// </summary>
    private static void BoxingScene()
    {
        Kept();
        var canvas = Node(null, "Canvas").transform;
        var localBar = HealthBar(canvas, "LocalHP", true);
        var enemyBar = HealthBar(canvas, "EnemyHP", false);
        var notFound = MakeText(canvas, "NotFound", "Face not found", false).gameObject;
        var loader = Node(canvas, "Loader");
        var loaderText = MakeText(loader.transform, "Text", "Waiting for your opponent");
        var loading = loader.AddComponent<LoadingAnimator>();
        loading.loader = (RectTransform)MakeImage(loader.transform, "Spinner").transform;

        var pushToTalk = MakeImage(canvas, "PushToTalk").gameObject.AddComponent<PushToTalk>();
        pushToTalk.spritePush = Art("Pushed");
        pushToTalk.spriteNotPush = Art("NotPushed");
        var back = MakeButton(canvas, "Back");
        var globalBack = back.gameObject.AddComponent<GlobalBack>();
        // The button's click goes to the GlobalBack added to that same button.
        back.onClick.AddListener(globalBack.GoMenu);
        Node(canvas, "FPS").AddComponent<FPS>().tempText = MakeText(canvas, "FPS", "");
        Node(canvas, "FPSUnet").AddComponent<FPSUnet>().tempText = MakeText(canvas, "FPSUnet", "");
        var indication = MakeImage(canvas, "Indication");

        var ads = Node(canvas, "RoundAds");
        MakeText(ads.transform, "EndRoundPanel/CountDownText", "");
        MakeText(ads.transform, "EndRoundPanel/RoundText", "");
        // The end-of-round and banner panels are hidden only after their text children are made
        // under them.
        ads.transform.Find("EndRoundPanel").gameObject.SetActive(false);
        MakeText(ads.transform, "BannerAdScreen/CounterText", "6");
        ads.transform.Find("BannerAdScreen").gameObject.SetActive(false);
        ads.AddComponent<GoogleAdmob>();
        ads.AddComponent<AdmobBannerAd>();
        ads.AddComponent<BannerAdScreen>();
        ads.AddComponent<EndOfRoundAd>();

        // Four vertices make the plain two-triangle quad used for the enemy video.
        var enemyVideo = Quad(null, "EnemyVideo", 4);
        enemyVideo.transform.localScale = VideoScale;
        var enemyCamera = Node(null, "EnemyCamera").AddComponent<Camera>();
        enemyCamera.orthographicSize = VideoScale.y / 2;
        var findEnemyFace = enemyVideo.AddComponent<FindEnemyFace>();
        findEnemyFace.textureCameraEnemy = enemyCamera;
        findEnemyFace.enemyVideo = enemyVideo.transform;
        enemyVideo.AddComponent<CoordNavigator>();

        var localVideo = Node(null, "LocalVideo");
        localVideo.transform.localScale = VideoScale;

        // The face mesh takes one vertex per entry of PointStabilization.correct, laid out by
        // Quad's pattern.
        var face = Quad(null, "Face", PointStabilization.correct.Count);
        var fflFace = face.AddComponent<FFLFace>();
        fflFace.textNotFind = notFound;
        fflFace.meshRenderer = face.GetComponent<MeshRenderer>();
        // Four corner nodes, FaceBox/Corner0 to Corner3, fill the face's list in order.
        fflFace.listTempCube = new System.Collections.Generic.List<GameObject>();
        for (int i = 0; i < 4; i++)
        {
            fflFace.listTempCube.Add(Node(null, "FaceBox/Corner" + i));
        }

        var fists = Node(null, "Fists");
        var punchSpawner = fists.AddComponent<PunchSpawner>();
        punchSpawner.fistLeftEnemy = Node(fists.transform, "FistLeftEnemy").AddComponent<Fist>();
        punchSpawner.fistRightEnemy = Node(fists.transform, "FistRightEnemy").AddComponent<Fist>();
        punchSpawner.fistLeftLocal = Node(fists.transform, "FistLeftLocal").AddComponent<Fist>();
        punchSpawner.fistRightLocal = Node(fists.transform, "FistRightLocal").AddComponent<Fist>();
        // The array order is enemy left, enemy right, local left, local right.
        punchSpawner.fists = new[] { punchSpawner.fistLeftEnemy.gameObject, punchSpawner.fistRightEnemy.gameObject, punchSpawner.fistLeftLocal.gameObject, punchSpawner.fistRightLocal.gameObject };
        // Resources.Load gives null if no Bam asset sits at Prefabs/Bam.
        Node(null, "Bams").AddComponent<BamController>().prefabBum = Resources.Load<Bam>("Prefabs/Bam");

        var voice = Node(null, "Voice");
        voice.AddComponent<AudioSource>();
        // The audio chat shares its object with the AudioSource added just before it.
        var audioChat = voice.AddComponent<FFLAudioChatDLL>();

        // Fight carries every manager; the lines below cross-link them with the video chat, the
        // face finders, the fists and the bars.
        var fight = Node(null, "Fight");
        var videoChat = fight.AddComponent<FFLVideoChatDLL>();
        videoChat.vcObject = enemyVideo;
        var videoChatUnet = fight.AddComponent<FFLVideoChatUnet>();
        videoChatUnet.remoteView = enemyVideo;
        videoChatUnet.findEnemyFace = findEnemyFace;
        var findFaceLocal = fight.AddComponent<FindFaceLocal>();
        findFaceLocal.localVideo = localVideo.transform;
        fflFace.findFaceLocal = findFaceLocal;
        var distributor = fight.AddComponent<MessagesDistributor>();
        distributor.indication = indication;
        distributor.punchSpawner = punchSpawner;
        // The cast requires the local video node's transform to be a RectTransform, or it throws.
        distributor.quadLocal = (RectTransform)localVideo.transform;
        distributor._FFLVideoChatUnet = videoChatUnet;
        distributor.fflAudioChatDLL = audioChat;
        distributor.EnemyHP = enemyBar;
        var eventManager = fight.AddComponent<EventManager>();
        eventManager.localFFLFace = fflFace;
        eventManager.findFaceLocal = findFaceLocal;
        eventManager.panelLoader = loader;
        eventManager.localParent = localVideo.transform;
        eventManager.enemyParent = enemyVideo.transform;
        eventManager.localHPbar = localBar;
        eventManager.textOnLoader = loaderText;
        eventManager.globalBack = globalBack;
        var roundController = fight.AddComponent<RoundController>();
        roundController.localHP = localBar;
        roundController.enemyHP = enemyBar;
        fight.AddComponent<StartSetter>().loader = loader;
    }

    /// <summary>
    /// Puts a 500 by 40 mask image under name/Mask and the HPBar on the mask's parent, the name
    /// node; the bar's width matches the mask's 500.
    /// </summary>
    private static HPBar HealthBar(Transform canvas, string name, bool isLocal)
    {
        var mask = MakeImage(canvas, name + "/Mask");
        ((RectTransform)mask.transform).sizeDelta = new Vector2(500, 40);
        var bar = mask.transform.parent.gameObject.AddComponent<HPBar>();
        bar.mask = (RectTransform)mask.transform;
        bar.width = 500;
        bar.isLocalHP = isLocal;
        return bar;
    }

    /// <summary>
    /// A flat mesh of the given number of vertices, drawn by a renderer of its own.
    /// </summary>
    private static GameObject Quad(Transform parent, string name, int vertices)
    {
        // Lays vertex i at x = i % 2 and y = i / 2 % 2, each less 0.5, with the same uv values
        // without the offset, and joins every three consecutive vertices into a strip triangle.
        // Four vertices give corners (-0.5,-0.5), (0.5,-0.5), (-0.5,0.5), (0.5,0.5) and triangles
        // 0-1-2 and 1-2-3. Past four, the positions repeat every four vertices. Fewer than two
        // vertices gives a negative triangle array length.
        var quad = Node(parent, name);
        var mesh = new Mesh();
        var positions = new Vector3[vertices];
        var uv = new Vector2[vertices];
        var triangles = new int[(vertices - 2) * 3];
        for (int i = 0; i < vertices; i++)
        {
            positions[i] = new Vector3(i % 2 - 0.5f, i / 2 % 2 - 0.5f, 0);
            uv[i] = new Vector2(i % 2, i / 2 % 2);
        }
        for (int i = 0; i < vertices - 2; i++)
        {
            triangles[i * 3] = i;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = i + 2;
        }
        mesh.vertices = positions;
        mesh.uv = uv;
        mesh.triangles = triangles;
        quad.AddComponent<MeshFilter>().mesh = mesh;
        quad.AddComponent<MeshRenderer>();
        return quad;
    }
}
