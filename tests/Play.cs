using System;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the game's scene as the start does, with frames stepped without waiting.
public static class Play
{
    public const float frameTime = 1f / 60f;

    public static GameScene scene => GameScene.current;

    public static string folder;

    // A fresh scene with a data folder of its own.
    public static void Load()
    {
        // Each test gets a new folder, so maps saved by earlier tests never count as existing.
        folder = Directory.CreateTempSubdirectory("vrshooter").FullName;
        // This is set before the scene loads so that the scene saves and loads under this folder.
        Application.dataPath = folder;
        GameScene.Load();
        // One frame runs the scene's start.
        Step(frameTime);
    }

    public static void Step(float seconds)
    {
        // Runs whole frames. Step(frameTime) runs exactly one, and other durations round to about
        // seconds × 60 frames.
        for (float time = 0; time < seconds; time += frameTime)
        {
            Host.RunFrame(frameTime);
        }
    }

    // Answers the file dialog that the action opens with this line.
    public static void Choose(string path, Action action)
    {
        // The dialog reads one line of console input, and an empty line acts as a cancel.
        Console.SetIn(new StringReader(path + "\n"));
        action();
    }

    public static bool Shows(UnityEngine.UI.Button button)
    {
        // A button counts as shown only while the main menu is enabled.
        return button.gameObject.activeSelf && scene.controller.mainMenu.enabled;
    }

    public static void SelectAndAnalyze(string path)
    {
        Choose(path, scene.menu.OnSelectClick);
        // Importing completes over frames, and three seconds leaves room for it.
        Step(3f);
        Analyze();
    }

    // Clicks Analyze and runs frames until Play shows.
    public static void Analyze()
    {
        scene.menu.onAnalyzeClick();
        // The sleep gives analysis time that frames alone don't. The 2000 tries cap the wait at
        // about ten seconds of sleep before the assert fails.
        for (int i = 0; i < 2000 && !Shows(scene.menu.playButton); i++)
        {
            Thread.Sleep(5);
            Step(frameTime);
        }
        Assert.True(Shows(scene.menu.playButton));
    }

    // A mono WAV of 50 ms noise bursts at these times, two seconds longer than the last.
    public static string WriteClicks(string name, params float[] clicks)
    {
        string path = Path.Combine(folder, name + ".wav");
        // Each burst takes 2205 samples (50 ms), so the two-second tail always fits the last one.
        // Clicks up to 7.3 s give 9.3 × 44100 = 410130 samples.
        float[] samples = new float[(int)((clicks.Max() + 2f) * 44100)];
        // A fixed seed makes every written file the same from run to run.
        System.Random noise = new System.Random(1);
        foreach (float click in clicks)
        {
            for (int i = 0; i < 2205; i++)
            {
                // The decay falls to about 0.04 by the burst's last sample, and 0.8 keeps the peak
                // below full scale.
                samples[(int)(click * 44100) + i] = (float)(noise.NextDouble() * 2 - 1) * MathF.Exp(-i / 700f) * 0.8f;
            }
        }
        using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(44100, 16, 1)))
        {
            writer.WriteSamples(samples, 0, samples.Length);
        }
        return path;
    }

    public static float[] Beats(int count)
    {
        // The beats are 0.5 s apart from 0.6 s, so Beats(6) ends at 3.1 s. The tests expect one
        // onset per beat.
        return Enumerable.Range(0, count).Select(i => 0.6f + 0.5f * i).ToArray();
    }
}
