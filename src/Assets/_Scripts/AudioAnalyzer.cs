/*
 * Turns spectra fed one chunk per call into beat onsets. Each call records the chunk's rectified
 * spectral flux, the summed rise of every bin since the previous spectrum, and its strongest
 * frequency. A chunk's threshold needs thresholdWindowHalf neighbours' flux after it, so judging
 * lags input by that many calls, and the last chunks of a stream are never judged. A judged chunk
 * lets its predecessor be tested as a local flux maximum; peaks that pass spacing and density
 * limits become Onsets with pitch, gaps, average BPM and an end position from controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One record per analysed chunk; threshold, prunedSpectralFlux and isPeak are filled in later
/// calls.
/// </summary>
[Serializable]
public class SpectralFluxInfo
{
    public float time;
    public float spectralFlux;
    public float threshold;
    public float prunedSpectralFlux;
    public bool isPeak;
    public float intensity;
    public float lengthOfSample;
    public float speed;
}

/// <summary>
/// One accepted peak, with gaps to its neighbours and where its target ends up.
/// </summary>
public class Onset
{
    public float timeInSong;
    public bool leftHit;
    public float spectralFlux;
    public float threshold;
    public float prunedSpectralFlux;
    public float frequency;
    public float pitch;
    public float timeFromLastOnset;
    public float timeToNextOnset;
    public Vector3 endPosition;
    public int rowIndex;
    public int colIndex;
    public float intensity;
    public float speed;
    public int sampleIndex;
    public float avgBPM;
}

public class AudioAnalyzer
{
    public float speedMult;
    public float thresholdMultiplier;
    public GameController controller;
    public float constantSpeed;
    public int targetsPerRange;
    public float targetTimeRange;
    public float minTimeBetweenTargets;
    public int sampleRate;

    /// <summary>
    /// Grows by one per call, index-aligned with strongestFrequencies.
    /// </summary>
    public List<SpectralFluxInfo> spectralFluxSamples = new List<SpectralFluxInfo>();
    public List<Onset> audioOnsets = new List<Onset>();
    public float maxPitch;

    // Chunks on each side of a chunk whose mean flux sets its threshold
    int thresholdWindowHalf = 25;
    /// <summary>
    /// Null before the first call, so the first chunk's flux is the sum of its positive bins.
    /// </summary>
    float[] previousSpectrum;
    List<float> strongestFrequencies = new List<float>();

    public void analyzeSpectrum(float[] spectrum, float time, float intensity)
    {
        SpectralFluxInfo info = new SpectralFluxInfo();
        info.time = time;
        info.intensity = intensity;
        // N bins come from 2(N-1) samples: 513 bins at 44100 Hz give 1024 / 44100 ≈ 0.023 s.
        info.lengthOfSample = 2f * (spectrum.Length - 1) / sampleRate;
        info.speed = constantSpeed + intensity * speedMult;
        info.spectralFlux = getRectifiedSpectralFlux(spectrum);
        spectralFluxSamples.Add(info);
        strongestFrequencies.Add(getStrongestFrequency(spectrum));
        // The next flux indexes this by the new spectrum's bins, so spectra must keep one length.
        previousSpectrum = spectrum;

        //The chunk whose window ahead has now arrived is judged; a peak needs its next neighbour judged too
        int index = spectralFluxSamples.Count - 1 - thresholdWindowHalf;
        if (index >= 0)
        {
            spectralFluxSamples[index].threshold = getFluxThreshold(index);
            spectralFluxSamples[index].prunedSpectralFlux = Mathf.Max(0, spectralFluxSamples[index].spectralFlux - spectralFluxSamples[index].threshold);
            if (index >= 2 && isPeak(index - 1))
            {
                spectralFluxSamples[index - 1].isPeak = true;
                addOnset(index - 1);
            }
        }
    }

    float getRectifiedSpectralFlux(float[] spectrum)
    {
        float sum = 0;
        for (int i = 0; i < spectrum.Length; i++)
        {
            float previous = previousSpectrum == null ? 0 : previousSpectrum[i];
            sum += Mathf.Max(0, spectrum[i] - previous);
        }
        return sum;
    }

    float getFluxThreshold(int index)
    {
        // The window is clipped only at the start: index 0 averages 26 values, not 51.
        int start = Mathf.Max(0, index - thresholdWindowHalf);
        int end = Mathf.Min(spectralFluxSamples.Count - 1, index + thresholdWindowHalf);
        float sum = 0;
        for (int i = start; i <= end; i++)
        {
            sum += spectralFluxSamples[i].spectralFlux;
        }
        return thresholdMultiplier * sum / (end - start + 1);
    }

    bool isPeak(int index)
    {
        // Strictly above both neighbours, so an equal pair at the top yields no peak, and zero
        // pruned flux never does.
        return spectralFluxSamples[index].prunedSpectralFlux > spectralFluxSamples[index - 1].prunedSpectralFlux &&
            spectralFluxSamples[index].prunedSpectralFlux > spectralFluxSamples[index + 1].prunedSpectralFlux;
    }

    float getStrongestFrequency(float[] spectrum)
    {
        // Starting at bin 1 skips the DC bin, and ties keep the lower bin; bin 10 of 513 at 44100
        // Hz gives 10 · 44100 / 1024 ≈ 430.7 Hz.
        int strongest = 1;
        for (int i = 2; i < spectrum.Length; i++)
        {
            if (spectrum[i] > spectrum[strongest])
            {
                strongest = i;
            }
        }
        return strongest * sampleRate / (2f * (spectrum.Length - 1));
    }

    void addOnset(int index)
    {
        SpectralFluxInfo info = spectralFluxSamples[index];
        Onset last = audioOnsets.Count > 0 ? audioOnsets[audioOnsets.Count - 1] : null;
        // A peak closer than minTimeBetweenTargets to the last onset is dropped.
        if (last != null && info.time - last.timeInSong < minTimeBetweenTargets)
        {
            return;
        }
        // Counts earlier onsets within targetTimeRange of this one; reaching targetsPerRange drops
        // the peak.
        if (audioOnsets.Count(onset => info.time - onset.timeInSong <= targetTimeRange) >= targetsPerRange)
        {
            return;
        }

        Onset newOnset = new Onset();
        newOnset.timeInSong = info.time;
        newOnset.sampleIndex = index;
        newOnset.spectralFlux = info.spectralFlux;
        newOnset.threshold = info.threshold;
        newOnset.prunedSpectralFlux = info.prunedSpectralFlux;
        newOnset.intensity = info.intensity;
        newOnset.speed = info.speed;
        newOnset.frequency = strongestFrequencies[index];
        // Note number from frequency: 440 Hz gives 69, 880 Hz gives 81.
        newOnset.pitch = 69 + 12 * Mathf.Log(newOnset.frequency / 440f, 2);
        if (last != null)
        {
            newOnset.timeFromLastOnset = info.time - last.timeInSong;
            last.timeToNextOnset = newOnset.timeFromLastOnset;
            // Mean gap is the span since the first onset over the earlier onsets' count: first at
            // 1 s, three earlier, now 4 s gives 1 s, so 60 BPM.
            newOnset.avgBPM = 60f / ((info.time - audioOnsets[0].timeInSong) / audioOnsets.Count);
        }
        // Added before getEndPosition, so Count - 1 is the new onset's own index.
        audioOnsets.Add(newOnset);

        if (last != null)
        {
            newOnset.endPosition = controller.getEndPosition(newOnset.timeFromLastOnset, audioOnsets.Count - 1);
        }
        else
        {
            // The first onset sits mid-grid; leftHit is false because the column equals columns /
            // 2.
            newOnset.rowIndex = controller.rows / 2;
            newOnset.colIndex = controller.columns / 2;
            newOnset.leftHit = newOnset.colIndex > controller.columns / 2;
            newOnset.endPosition = controller.points[newOnset.rowIndex, newOnset.colIndex];
        }
        // maxPitch starts at 0, so only positive pitches raise it.
        maxPitch = Mathf.Max(maxPitch, newOnset.pitch);
    }
}
