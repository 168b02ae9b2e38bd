/*
 * Checks the audio analysis and its save format through the Play helper. Each test loads a fresh
 * scene with its own data folder, writes a WAV of noise clicks, selects and analyzes it, and then
 * reads the results from GameController.preProcessedAudioAnalyzer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class AnalysisTests
{
    [Fact]
    public void OnsetsFallOnTheClicksWithinTheRules()
    {
        // Load has to run first, because WriteClicks writes into the folder that Load creates.
        Play.Load();
        // Beats 0.3 s apart (the fourth within a second is one too many), a pair 0.1 s apart, then lone clicks
        float[] clicks = { 0.6f, 0.9f, 1.2f, 1.5f, 1.8f, 2.1f, 2.4f, 3.5f, 3.6f, 4.8f, 6f, 7.3f };
        // The expected list leaves out 1.5 and 3.6, the clicks that break the limits described
        // above.
        float[] expected = { 0.6f, 0.9f, 1.2f, 1.8f, 2.1f, 2.4f, 3.5f, 4.8f, 6f, 7.3f };
        Play.SelectAndAnalyze(Play.WriteClicks("clicks", clicks));

        AudioAnalyzer analyzer = GameController.preProcessedAudioAnalyzer;
        GameController controller = Play.scene.controller;
        // One spectral flux sample's length is the timing tolerance, since an onset can only be
        // placed to the nearest chunk.
        float chunk = analyzer.spectralFluxSamples[0].lengthOfSample;
        Assert.Equal(expected.Length, analyzer.audioOnsets.Count);
        for (int i = 0; i < expected.Length; i++)
        {
            Onset onset = analyzer.audioOnsets[i];
            Assert.InRange(onset.timeInSong, expected[i] - chunk, expected[i] + chunk);
            // An onset's end position must be the grid point at its own row and column.
            Assert.Equal(controller.points[onset.rowIndex, onset.colIndex], onset.endPosition);
            Assert.True(i == 0 || onset.timeInSong - analyzer.audioOnsets[i - 1].timeInSong >= controller.minTimeBetweenTargets);
            // This counts the onsets in the window that ends at this onset, including the onset
            // itself, and the count must not exceed targetsPerRange.
            Assert.True(analyzer.audioOnsets.Count(other => other.timeInSong <= onset.timeInSong && onset.timeInSong - other.timeInSong <= controller.targetSecondRange) <= controller.targetsPerRange);
        }
    }

    [Fact]
    public void SavedMapComesBackWholeAndForeignTypesAreRefused()
    {
        Play.Load();
        Play.SelectAndAnalyze(Play.WriteClicks("saved", Play.Beats(8)));
        AudioAnalyzer analyzer = GameController.preProcessedAudioAnalyzer;
        // The map is built straight from the analyzer's lists, so it can be compared field by
        // field after loading.
        GameplayData map = new GameplayData { songName = "saved", spectralFluxList = analyzer.spectralFluxSamples, audioOnsets = analyzer.audioOnsets };
        SaveLoadManager.SaveCustomMusicData(map);

        // Both loaders read the same save, found by song name.
        GameplayData level = SaveLoadManager.LoadLevelData("saved");
        CustomMusicSaveData custom = SaveLoadManager.LoadCustomMusicData("saved");
        Assert.Equal(map.audioOnsets.Count, level.audioOnsets.Count);
        Assert.Equal(map.audioOnsets.Count, custom.serialOnsetList.Count);
        for (int i = 0; i < map.audioOnsets.Count; i++)
        {
            Onset saved = map.audioOnsets[i];
            foreach (Onset loaded in new Onset[] { level.audioOnsets[i], custom.serialOnsetList[i] })
            {
                Assert.Equal(saved.endPosition, loaded.endPosition);
                // A loaded position must still be a key of objectMap, so value equality alone is
                // not enough.
                Assert.True(Play.scene.controller.objectMap.ContainsKey(loaded.endPosition));
                // Comparing tuples checks every field in one assertion and reports all of them on
                // failure.
                Assert.Equal((saved.timeInSong, saved.sampleIndex, saved.rowIndex, saved.colIndex, saved.leftHit, saved.speed, saved.pitch, saved.timeToNextOnset),
                    (loaded.timeInSong, loaded.sampleIndex, loaded.rowIndex, loaded.colIndex, loaded.leftHit, loaded.speed, loaded.pitch, loaded.timeToNextOnset));
            }
        }
        Assert.Equal(map.spectralFluxList.Select(info => (info.time, info.speed, info.lengthOfSample, info.isPeak)),
            level.spectralFluxList.Select(info => (info.time, info.speed, info.lengthOfSample, info.isPeak)));

        // The file is named the way a map for a song called "foreign" would be, so the loader
        // finds it.
        using (FileStream file = File.Create(Path.Combine(Application.dataPath, "BinaryFiles", "foreignMAP.vinyl")))
        {
            // An ArrayList is written in place of a map, so the file deserializes but holds the
            // wrong type.
            new BinaryFormatter().Serialize(file, new System.Collections.ArrayList { "not a map" });
        }
        Assert.Throws<SerializationException>(() => SaveLoadManager.LoadCustomMusicData("foreign"));
    }
}
