/*
 * Reads one command per line from standard input until input ends or a line reads "quit", and
 * turns each into a menu button press, a file dialog, a file drop, a timed wait, a trigger pull or
 * an aiming switch. After every command except wait, exactly one frame runs, then a status line
 * prints the scene's state. Each frame may fire at on-beat targets before Host.RunFrame advances
 * by a fixed step. GameScene.current is looked up again for each command rather than held.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using B83.Win32;
using UnityEngine;
using UnityEngine.UI;

// The start: plays the host's part that Unity would. It builds the scene, runs its frames, and takes
// the player's clicks, drops and trigger pulls as commands on standard input, one a line.
public static class Program
{
    /// <summary>
    /// Fixed step handed to Host.RunFrame; run also paces its sleeps by it.
    /// </summary>
    const float frameTime = 1f / 60f;
    /// <summary>
    /// Starts on, so on-beat targets are shot with no input until "aim off" is given.
    /// </summary>
    static bool autoAim = true;

    public static int Main(string[] args)
    {
        // Exactly one argument, the data folder; anything else prints usage and exits with 1.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example DATA_FOLDER (stands for Application.dataPath; maps go to its BinaryFiles/)");
            return 1;
        }
        Application.dataPath = args[0];
        GameScene.Load();
        // One frame before the first status, so the first line already reflects a run frame.
        frame();
        status();
        for (string line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
        {
            GameScene scene = GameScene.current;
            // Splits at the first space only, so a path after "drop" may hold spaces; an empty
            // line falls to case "" yet still runs a frame.
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "select":
                    click(scene.menu.selectButton, scene.menu.OnSelectClick);
                    break;
                case "analyze":
                    click(scene.menu.analyzeButton, scene.menu.onAnalyzeClick);
                    break;
                case "play":
                    click(scene.menu.playButton, scene.menu.onPlayClick);
                    break;
                case "browse":
                    scene.fileExplorer.FileSelect();
                    break;
                case "drop":
                    // A false return means no handler took the drop.
                    if (!UnityDragAndDropHook.Drop(new List<string> { argument }, new POINT(0, 0)))
                    {
                        Console.WriteLine("Nothing takes a dropped file now");
                    }
                    break;
                case "wait":
                    // Invariant culture makes "0.5" parse in any locale; a malformed number
                    // throws, and nothing catches it.
                    run(float.Parse(argument, CultureInfo.InvariantCulture));
                    break;
                case "fire":
                    // Anything but "left", including no argument, picks the right hand.
                    RaycastVRShooter hand = argument == "left" ? scene.leftHand : scene.rightHand;
                    // Fires at the target nearest that hand's gun end; with no targets, null is
                    // passed to fire.
                    scene.fire(hand, targets().OrderBy(target => Vector3.Distance(target.transform.position, hand.gunEnd.position)).FirstOrDefault());
                    break;
                case "aim":
                    autoAim = argument == "on";
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("Commands: select, analyze, play, browse, drop PATH, wait SECONDS, fire left|right, aim on|off, quit");
                    break;
            }
            // wait has already run its own frames.
            if (words[0] != "wait")
            {
                frame();
            }
            status();
        }
        return 0;
    }

    static bool shows(Button button)
    {
        // A button counts as showing only if it is active and the main menu is enabled.
        return button.gameObject.activeSelf && GameScene.current.controller.mainMenu.enabled;
    }

    static void click(Button button, Action onClick)
    {
        if (shows(button))
        {
            onClick();
        }
        else
        {
            Console.WriteLine("The " + button.name + " button is not showing");
        }
    }

    static TargetMove[] targets()
    {
        return UnityEngine.Object.FindObjectsOfType<TargetMove>();
    }

    // Runs frames for that long, about 60 a second in real time.
    static void run(float seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // Frame count is floor(seconds / frameTime), so "wait 1" runs about 60 frames and anything
        // under a sixtieth of a second runs none.
        for (int i = 1; i <= Mathf.FloorToInt(seconds / frameTime); i++)
        {
            frame();
            // Sleeps until frame i's scheduled time since the start; when behind, it sleeps 0 so
            // frames catch up.
            Thread.Sleep(Math.Max(0, (int)(i * frameTime * 1000 - clock.ElapsedMilliseconds)));
        }
    }

    // While aiming is on, each hand shoots a target of its own colour that is on the beat.
    static void frame()
    {
        GameScene scene = GameScene.current;
        // Aiming off gives an empty array, so no hand fires.
        RaycastVRShooter[] hands = autoAim ? new[] { scene.leftHand, scene.rightHand } : new RaycastVRShooter[0];
        foreach (RaycastVRShooter hand in hands)
        {
            // Takes the first matching target only, so each hand fires at most once per frame, and
            // before RunFrame.
            TargetMove target = targets().FirstOrDefault(candidate => candidate.onBeat && candidate.handNumber == hand.handNumber);
            if (target != null)
            {
                scene.fire(hand, target);
            }
        }
        Host.RunFrame(frameTime);
    }

    static void status()
    {
        GameScene scene = GameScene.current;
        AudioSource song = scene.controller.audioSource;
        // Only the buttons that pass shows are listed.
        Button[] buttons = { scene.menu.selectButton, scene.menu.analyzeButton, scene.menu.playButton };
        // Song time is one decimal in invariant culture, or "-" while the song is not playing.
        Console.WriteLine("> song: " + scene.menu.songTitle.text +
            " | buttons: " + string.Join(" ", buttons.Where(shows).Select(button => button.name)) +
            " | menu: " + (scene.controller.mainMenu.enabled ? "shown" : "hidden") +
            " | time: " + (song.isPlaying ? song.time.ToString("F1", CultureInfo.InvariantCulture) : "-") +
            " | targets: " + targets().Length +
            " | hits: " + scene.controller.amountHit +
            " | score: " + scene.controller.displayText.text +
            " | browse: " + scene.fileExplorer.title.text);
    }
}
