using System;
using System.Collections.Concurrent;
using System.Threading;

/// <summary>
/// The start: does Unity's part for the game. Runs frames at 30 a second and the commands typed
/// on standard input; the end of standard input quits.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Host.RealTime = true;
        Host.Start(args.Length > 0 ? args[0] : Scenes.First);
        // The scene's components start in the next frame, before the first command meets them.
        Host.Wait(Host.FrameTime);

        var commands = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.Add("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        while (true)
        {
            string command;
            if (commands.TryTake(out command))
            {
                if (!Host.Run(command, Console.Out))
                {
                    return;
                }
            }
            else
            {
                Host.Wait(Host.FrameTime);
            }
        }
    }
}
