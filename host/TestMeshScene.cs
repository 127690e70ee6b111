/*
 * Builds the TestMesh scene. It makes a canvas holding a raw image and the round-indication texts,
 * plus root objects for texture combining, the mesh, the JSON sample, the camera plane and the
 * levers, and links each component to its objects. Plain supplies the solid-colour textures that
 * Combine blends.
 */
using Assets.OBVOVAN.Scripts.TestMesh;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The test bench: texture blending, mesh editing, the JSON sample, the camera plane, the round
    /// indications and the UNET levers.
    /// </summary>
    private static void TestMeshScene()
    {
        var canvas = Node(null, "Canvas").transform;
        var combine = Node(null, "Combine").AddComponent<Combine>();
        combine.bg = Plain(new Color32(128, 128, 128, 255));
        // The three textures are pure red, green and blue, each 1024x1024, laid over the mid-grey
        // (128) background texture.
        combine.textures = new[] { Plain(new Color32(255, 0, 0, 255)), Plain(new Color32(0, 255, 0, 255)), Plain(new Color32(0, 0, 255, 255)) };
        combine.rI = Node(canvas, "RawImage").AddComponent<RawImage>();

        Quad(null, "Mesh", 4).AddComponent<CreateMesh>();
        Node(null, "JsonSample").AddComponent<Class1>();

        var cameraController = Node(null, "CameraController").AddComponent<CameraController>();
        cameraController.plane = Quad(null, "Plane", 4);

        var indications = Node(canvas, "RoundIndications").AddComponent<RoundIndications>();
        // MakeText finds the RoundIndications object made just above instead of making a second
        // one, so all four texts share that parent.
        indications.three = MakeText(canvas, "RoundIndications/Three", "3").gameObject;
        indications.two = MakeText(canvas, "RoundIndications/Two", "2").gameObject;
        indications.one = MakeText(canvas, "RoundIndications/One", "1").gameObject;
        indications.roundText = MakeText(canvas, "RoundIndications/RoundText", "");

        var levers = Node(null, "Levers").AddComponent<Levers>();
        levers.indication = MakeImage(levers.transform, "Indication");
    }

    /// <summary>
    /// A 1024x1024 texture of one colour.
    /// </summary>
    private static Texture2D Plain(Color32 color)
    {
        // The array holds 1024 * 1024 = 1048576 pixels, all the same colour. Apply then commits
        // the pixels written by SetPixels32.
        var texture = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);
        var pixels = new Color32[1024 * 1024];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = color;
        }
        texture.SetPixels32(pixels);
        texture.Apply();
        return texture;
    }
}
