/*
 * Runs the game from a console. A background thread queues trimmed lines from standard input. The
 * main loop steps the engine by the real time elapsed and prints the screen once it has stopped
 * changing. It then takes one queued command per pass: quit, pause, resume or a button number for
 * Engine.Tap. An empty line is skipped, and closed input counts as quit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host: loads the first scene (or the one named on the command line), runs the frames in real
/// time, prints the screen whenever it changes and takes taps from standard input.
/// </summary>
public static class Program
{
    static readonly TimeSpan settle = TimeSpan.FromMilliseconds(300);

    public static void Main(string[] args)
    {
        Scenes.Register();
        BlockingCollection<string> input = new BlockingCollection<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Add(line.Trim()); input.CompleteAdding(); }) { IsBackground = true }.Start();

        Engine.LoadScene(args.Length > 0 ? args[0] : Scenes.First);
        Stopwatch clock = Stopwatch.StartNew();
        TimeSpan last = clock.Elapsed, changed = last;
        string shown = null, seen = null;
        bool paused = false;
        while (true)
        {
            TimeSpan now = clock.Elapsed;
            if (!paused) Engine.Step((float)(now - last).TotalSeconds);
            last = now;
            string screen = string.Join("\n", Engine.Screen());
            // A new screen restarts the settle timer, so a screen that changes every frame during
            // an animation is printed only after 300 ms without change.
            if (screen != seen) { seen = screen; changed = now; }
            else if (screen != shown && now - changed >= settle) { shown = screen; Console.WriteLine("----\n" + screen); }

            string line;
            // Input waits until the printed screen is current, so a number always refers to the
            // buttons the user saw; once input is closed and drained, the assignment supplies
            // quit.
            if (screen == shown && (input.TryTake(out line) || input.IsCompleted && (line = "quit") != null))
            {
                if (line == "quit") { Engine.Quit(); return; }
                if (line.Length == 0) continue;
                int n;
                if (line == "pause" || line == "resume") { paused = line == "pause"; Engine.Pause(paused); }
                else if (!int.TryParse(line, out n) || !Engine.Tap(n)) Console.WriteLine("No button " + line);
            }
            Thread.Sleep(30);
        }
    }
}
