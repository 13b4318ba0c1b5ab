using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

// Unity's part: the scenes, the frame loop in real time, and typed lines as the player's touches.
public static class Program
{
    private const float FrameSeconds = 1f / 30f;

    public static void Main()
    {
        // The game's hosts point at the server stand-in on this machine unless the setting says otherwise.
        if (Environment.GetEnvironmentVariable("GAME_SERVER_HOST") == null)
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_HOST", "127.0.0.1");
        }
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        Thread reader = new Thread(() =>
        {
            // The raw stream: a Console.ReadLine waiting on a terminal would hold up the frame loop's output.
            StreamReader input = new StreamReader(Console.OpenStandardInput());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            lines.Enqueue("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        Scenes.Register();
        EngineLoop.LoadScene(Scenes.Loader);

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            EngineLoop.RunFrame((float)(now - last));
            last = now;

            string input;
            while (lines.TryDequeue(out input))
            {
                if (!Scenes.Touch(input, FrameSeconds, Console.Out))
                {
                    return;
                }
            }

            double wait = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }
    }
}
