/*
 * Plays the scene through its menus as a player would: choosing files through the console-fed
 * dialog, dropping files, analyzing, playing and shooting. Frames are stepped between actions so
 * that loading and coroutines can advance. Each test starts with Play.Load, which gives it a fresh
 * scene and its own data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using B83.Win32;
using UnityEngine;
using Xunit;

public class SceneTests
{
    /// <summary>
    /// This is evaluated on each access, so it lists only the targets alive at that moment.
    /// </summary>
    static TargetMove[] targets => Object.FindObjectsOfType<TargetMove>();

    [Fact]
    public void SelectImportsWavAndMp3AndACancelChangesNothing()
    {
        Play.Load();
        OpeningMenu menu = Play.scene.menu;
        // An empty answer acts as a cancelled dialog, so the title stays empty and Analyze stays
        // hidden.
        Play.Choose("", menu.OnSelectClick);
        Play.Step(3f);
        Assert.Equal("", menu.songTitle.text);
        Assert.False(Play.Shows(menu.analyzeButton));

        Play.Choose(Play.WriteClicks("song", 1f), menu.OnSelectClick);
        Play.Step(3f);
        Assert.Equal("song.wav", menu.songTitle.text);
        // A click at 1 s plus the two seconds of tail that WriteClicks adds makes a 3 s clip,
        // checked to two decimal places.
        Assert.Equal(3f, Play.scene.controller.audioSource.clip.length, 2);
        Assert.True(Play.Shows(menu.analyzeButton));

        Play.Choose(Path.GetFullPath("data/click.mp3"), menu.OnSelectClick);
        // This is checked before stepping, so Analyze hides as soon as a new file is chosen,
        // before it finishes loading.
        Assert.False(Play.Shows(menu.analyzeButton));
        Play.Step(3f);
        Assert.Equal("click.mp3", menu.songTitle.text);
        // The clip reports 22050 Hz, unlike the 44100 Hz WAVs written above.
        Assert.Equal(22050, Play.scene.controller.audioSource.clip.frequency);
        Assert.True(Play.Shows(menu.analyzeButton));
    }

    [Fact]
    public void AnalyzeShowsPlayAndAFreshSceneLoadsTheSavedMap()
    {
        Play.Load();
        string song = Play.WriteClicks("beats", Play.Beats(6));
        Play.SelectAndAnalyze(song);
        Assert.Equal(6, GameController.preProcessedAudioAnalyzer.audioOnsets.Count);
        // No map has been saved yet, because only Play writes one.
        Assert.False(Play.scene.controller.fileExists);
        Play.scene.menu.onPlayClick();

        // GameScene.Load is called without Play.Load, so the new scene keeps the same data folder
        // and finds the map that Play saved.
        GameScene.Load();
        Play.Step(Play.frameTime);
        Play.SelectAndAnalyze(song);
        Assert.True(Play.scene.controller.fileExists);
    }

    [Fact]
    public void PlaySavesTheMapAndTargetsArriveOnTheBeatUntilTheLevelRestarts()
    {
        Play.Load();
        // Fourteen beats, 0.5 s apart, from 0.6 s to 7.1 s.
        float[] beats = Play.Beats(14);
        Play.SelectAndAnalyze(Play.WriteClicks("level", beats));
        GameScene level = Play.scene;
        level.menu.onPlayClick();
        // Play writes the map into BinaryFiles as the song name followed by MAP.vinyl.
        Assert.True(File.Exists(Path.Combine(Play.folder, "BinaryFiles", "levelMAP.vinyl")));
        Assert.False(level.controller.mainMenu.enabled);

        // Each target's closest approach to its indicator, and the song's time then: within a chunk and
        // the frames that the song takes to start
        Dictionary<TargetMove, (float distance, float time)> closest = new Dictionary<TargetMove, (float, float)>();
        float played = 0;
        // This runs for up to 20 s of frames and stops once Play.scene changes, which means the
        // level has restarted.
        for (int frame = 0; frame < 60 * 20 && Play.scene == level; frame++)
        {
            foreach (TargetMove target in targets)
            {
                float distance = Vector3.Distance(target.transform.position, target.GetDestination());
                if (!closest.ContainsKey(target) || distance < closest[target].distance)
                {
                    // The song's time is recorded at each new closest approach, so the final value
                    // is the arrival time.
                    closest[target] = (distance, level.controller.audioSource.time);
                }
            }
            played = Mathf.Max(played, level.controller.audioSource.time);
            Play.Step(Play.frameTime);
        }
        Assert.Equal(beats.Length, closest.Count);
        // Each target must come within 0.05 units of its destination, within 0.1 s of some beat.
        Assert.All(closest.Values, arrival => Assert.True(arrival.distance < 0.05f && beats.Any(beat => System.Math.Abs(beat - arrival.time) < 0.1f)));
        // The song must have played past the last beat before the restart ended it.
        Assert.True(played > beats.Last());
        Assert.NotSame(level, Play.scene);
        Assert.True(Play.Shows(Play.scene.menu.selectButton));
    }

    [Fact]
    public void OnlyAnOnBeatShotWithTheTargetsOwnHandScores()
    {
        Play.Load();
        Play.SelectAndAnalyze(Play.WriteClicks("shots", Play.Beats(14)));
        GameScene scene = Play.scene;
        scene.menu.onPlayClick();
        // At least two targets are needed: one is thrown away, and the other is shot.
        while (targets.Length < 2)
        {
            Play.Step(Play.frameTime);
        }
        TargetMove target = targets[0];

        // A target thrown with moveInTime plays its sound where it lands and goes
        TargetMove thrown = targets[1];
        // The target is sent to the origin over 0.05 s, and after 0.2 s it must be destroyed
        // (Unity's null comparison).
        thrown.StartCoroutine(thrown.moveInTime(thrown.transform.position, Vector3.zero, 0.05f));
        Play.Step(0.2f);
        Assert.True(thrown == null);

        // The hand whose number matches the left indicator is this target's own hand.
        RaycastVRShooter own = target.handNumber == scene.controller.leftIdicator ? scene.leftHand : scene.rightHand;
        RaycastVRShooter other = own == scene.leftHand ? scene.rightHand : scene.leftHand;
        // Neither this early shot with the own hand nor the later on-beat shot with the other hand
        // may score.
        scene.fire(own, target);
        Play.Step(Play.frameTime);
        while (!target.onBeat)
        {
            Play.Step(Play.frameTime);
        }
        scene.fire(other, target);
        Play.Step(Play.frameTime);
        Assert.Equal(0, scene.controller.amountHit);

        // The accuracy is read before the scoring shot, because that shot destroys the target.
        int accuracy = target.getAccuracy();
        scene.fire(own, target);
        Play.Step(Play.frameTime);
        Assert.Equal(1, scene.controller.amountHit);
        // The display shows the score for that accuracy, and the single ScoreObject it spawns is
        // gone after 1.1 s.
        Assert.Equal("" + scene.controller.scoreAmounts[accuracy], scene.controller.displayText.text);
        Assert.True(target == null);
        Assert.Single(Object.FindObjectsOfType<ScoreObject>());
        Play.Step(1.1f);
        Assert.Empty(Object.FindObjectsOfType<ScoreObject>());
    }

    [Fact]
    public void BrowseShowsTheChosenPath()
    {
        Play.Load();
        string song = Play.WriteClicks("browsed", 1f);
        // FileSelect also reads its answer from the console, and the title shows the full path.
        Play.Choose(song, Play.scene.fileExplorer.FileSelect);
        Assert.Equal(song, Play.scene.fileExplorer.title.text);
    }

    [Fact]
    public void ADroppedSongIsImportedNamedAndAnalyzed()
    {
        Play.Load();
        // This keeps the first scene's drop handler, so it can be checked after a second scene
        // replaces it.
        SongDragAndDrop before = Play.scene.menu.GetComponent<SongDragAndDrop>();
        GameScene.Load();
        string song = Play.WriteClicks("dropped", Play.Beats(6));
        UnityDragAndDropHook.Drop(new List<string> { song }, new POINT(10, 10));
        Play.Step(3f);
        // The replaced scene's handler logged nothing, and the drop landed in the new scene's
        // menu.
        Assert.Empty(before.log);
        Assert.Equal("dropped.wav", Play.scene.menu.songTitle.text);
        Assert.True(Play.Shows(Play.scene.menu.analyzeButton));

        Play.Analyze();
        Play.scene.menu.onPlayClick();
        // Playing the dropped song saves a map named after the dropped file.
        Assert.True(File.Exists(Path.Combine(Play.folder, "BinaryFiles", "droppedMAP.vinyl")));
    }
}
