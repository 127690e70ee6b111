/*
 * Drives the engine from outside. Start resets the engine, registers the scenes, loads one and
 * runs a frame, and Wait steps fixed 1/30 s frames, sleeping out each frame's remainder when
 * RealTime is set. Run splits text into one command a line and dispatches through Do, which finds
 * objects by scene path with Find. An exception from a command is added to Engine.Errors and
 * printed, and the script goes on. Show prints a hierarchy with its texts, fields, toggles,
 * sprites, non-white colours and playing sounds, and Shown gives the texture that save writes as a
 * PNG.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part of Unity: starts a scene, runs frames and carries out the typed commands. The
/// tests drive the game through these same calls.
/// </summary>
public static class Host
{
    public const float FrameTime = 1f / 30f;

    /// <summary>
    /// Frames keep to real time (30 a second); tests run them back to back.
    /// </summary>
    public static bool RealTime;

    public static void Start(string scene)
    {
        // Reset comes before registering and loading; the Wait then runs exactly one frame.
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Wait(FrameTime);
    }

    public static void Wait(float seconds)
    {
        // Rounds to whole frames with a minimum of one: 0.1 s gives 3 frames, while 0 or 0.01 s
        // still gives 1.
        int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
        for (int i = 0; i < frames; i++)
        {
            var watch = Stopwatch.StartNew();
            Engine.Frame(FrameTime);
            // Only the time left in the frame is slept, so a slow frame is not made up later.
            var left = TimeSpan.FromSeconds(FrameTime) - watch.Elapsed;
            if (RealTime && left > TimeSpan.Zero)
            {
                Thread.Sleep(left);
            }
        }
    }

    /// <summary>
    /// Runs the commands, one a line, and hands back what they and the game printed.
    /// </summary>
    public static string Run(string commands)
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Anything the game prints during the commands lands in the same writer; finally puts the
        // console back even if an exception escapes.
        Console.SetOut(output);
        try
        {
            // Lines are split on '\n' only, and the Trim in the other overload drops a trailing
            // '\r'. The false from quit is not checked here, so lines after it still run.
            foreach (var line in commands.Split('\n'))
            {
                Run(line, output);
            }
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// Runs one command; false once it is quit.
    /// </summary>
    public static bool Run(string command, TextWriter output)
    {
        // At most three words, so the third keeps its spaces, as in typed text or the x and y of
        // press.
        var words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        if (words[0] == "quit")
        {
            return false;
        }
        try
        {
            Do(words, output);
        }
        catch (Exception e)
        {
            Engine.Errors.Add(e);
            // Errors thrown in Host itself, such as an unknown command or an object not shown,
            // print just the message; others print the full exception.
            output.WriteLine("Exception: " + (e.TargetSite.DeclaringType == typeof(Host) ? e.Message : e.ToString()));
        }
        return true;
    }

    private static void Do(string[] words, TextWriter output)
    {
        // wait, key and show need no target and run before the lookup. show with no path prints
        // every active root; with a path it prints that object even when hidden.
        switch (words[0])
        {
            case "wait":
                // The invariant culture makes 0.5 parse with a point in any locale.
                Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                return;
            case "key":
                Engine.KeyUp((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                return;
            case "show":
                foreach (var root in Engine.Roots())
                {
                    if (words.Length == 1 && root.activeSelf)
                    {
                        Show(root.transform, "", output);
                    }
                }
                if (words.Length > 1)
                {
                    Show(Find(words[1]).transform, "", output);
                }
                return;
        }

        var target = Find(words[1]);
        // call and save work on hidden objects; every other command needs the object active in the
        // hierarchy.
        if (!target.activeInHierarchy && words[0] != "call" && words[0] != "save")
        {
            throw new ArgumentException(words[1] + " is not shown");
        }
        switch (words[0])
        {
            case "click":
                var button = target.GetComponent<Button>();
                // A button that is not interactable ignores the click without a message.
                if (button.interactable)
                {
                    button.onClick.Invoke();
                }
                return;
            case "type":
                target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                return;
            case "toggle":
                // Any word but on switches the toggle off; a missing third word throws.
                target.GetComponent<Toggle>().isOn = words[2] == "on";
                return;
            case "call":
                foreach (var component in target.GetComponents<MonoBehaviour>())
                {
                    // Looks on each component for a public instance method of exactly that name
                    // with no parameters, and calls every match; no match does nothing.
                    var method = component.GetType().GetMethod(words[2], BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                    if (method != null)
                    {
                        method.Invoke(component, null);
                    }
                }
                return;
            case "press":
                // The third word holds x and y; unlike wait, they parse with the current culture.
                var xy = words[2].Split(' ');
                var pointer = new PointerEventData { pressPosition = new Vector2(float.Parse(xy[0]), float.Parse(xy[1])) };
                pointer.position = pointer.pressPosition;
                foreach (var handler in target.GetComponents<IPointerDownHandler>())
                {
                    handler.OnPointerDown(pointer);
                }
                return;
            case "release":
                foreach (var handler in target.GetComponents<IPointerUpHandler>())
                {
                    // Release sends a fresh event with no position.
                    handler.OnPointerUp(new PointerEventData());
                }
                return;
            case "save":
                File.WriteAllBytes(words[2], Shown(target).EncodeToPNG());
                output.WriteLine("saved " + words[2]);
                return;
        }
        throw new ArgumentException("unknown command " + words[0]);
    }

    /// <summary>
    /// The first segment names a scene root (an active one first); the rest is a Transform.Find path.
    /// </summary>
    public static GameObject Find(string path)
    {
        var names = path.Split(new[] { '/' }, 2);
        GameObject found = null;
        foreach (var root in Engine.Roots())
        {
            // Among roots of the same name the first one found wins, unless it is inactive and a
            // later one is active. With an inactive and then an active Canvas root, the second is
            // picked.
            if (root.name == names[0] && (found == null || root.activeSelf && !found.activeSelf))
            {
                found = root;
            }
        }
        // A single segment returns the root itself; a missing root or path leaves null and throws.
        var target = found != null && names.Length > 1 ? found.transform.Find(names[1]) : found != null ? found.transform : null;
        if (target == null)
        {
            throw new ArgumentException("no object at " + path);
        }
        return target.gameObject;
    }

    private static void Show(Transform shown, string indent, TextWriter output)
    {
        // The hidden mark uses activeInHierarchy, but the walk below only enters children that are
        // active themselves. So the mark appears only when the starting object is inactive, on it
        // and on the active children below it.
        var line = indent + shown.name + (shown.gameObject.activeInHierarchy ? "" : " (hidden)");
        var text = shown.GetComponent<Text>();
        var input = shown.GetComponent<InputField>();
        var toggle = shown.GetComponent<Toggle>();
        var image = shown.GetComponent<Image>();
        var graphic = shown.GetComponent<Graphic>();
        var audio = shown.GetComponent<AudioSource>();
        if (text != null)
        {
            line += " \"" + text.text.Replace("\n", "\\n") + "\"";
        }
        if (input != null)
        {
            line += " [" + input.text + "]";
        }
        if (toggle != null)
        {
            line += toggle.isOn ? " (on)" : " (off)";
        }
        if (image != null && image.sprite != null)
        {
            line += " <" + image.sprite.name + ">";
        }
        // Graphic covers Text and Image too; any colour but white prints as RRGGBBAA hex, so red
        // is #FF0000FF.
        if (graphic != null && !graphic.color.Equals(Color.white))
        {
            Color32 colour = graphic.color;
            line += string.Format(" #{0:X2}{1:X2}{2:X2}{3:X2}", colour.r, colour.g, colour.b, colour.a);
        }
        if (audio != null && audio.isPlaying)
        {
            line += " (plays " + audio.clip.name + ")";
        }
        output.WriteLine(line);
        for (int i = 0; i < shown.childCount; i++)
        {
            if (shown.GetChild(i).gameObject.activeSelf)
            {
                Show(shown.GetChild(i), indent + "  ", output);
            }
        }
    }

    /// <summary>
    /// The picture shown by a raw image, an image or a renderer.
    /// </summary>
    public static Texture2D Shown(GameObject target)
    {
        // Looks for a RawImage first, then an Image (its sprite's texture, else its material's),
        // and otherwise a Renderer's material.
        Texture texture = null;
        if (target.GetComponent<RawImage>() != null)
        {
            texture = target.GetComponent<RawImage>().texture;
        }
        else if (target.GetComponent<Image>() != null)
        {
            var image = target.GetComponent<Image>();
            texture = image.sprite != null ? image.sprite.texture : image.material.mainTexture;
        }
        else
        {
            texture = target.GetComponent<Renderer>().material.mainTexture;
        }
        // A camera picture is copied into a new RGBA32 Texture2D, which EncodeToPNG needs; any
        // other texture that is not a Texture2D fails the cast.
        var camera = texture as WebCamTexture;
        if (camera == null)
        {
            return (Texture2D)texture;
        }
        var copy = new Texture2D(camera.width, camera.height, TextureFormat.RGBA32, false);
        copy.SetPixels32(camera.GetPixels32());
        return copy;
    }
}
