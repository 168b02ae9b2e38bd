/*
 * Persists analyzed song maps. GameplayData holds runtime Onset objects, while CustomMusicSaveData
 * holds SerializableOnset copies plus the song's spectral flux and clip figures. SaveLoadManager
 * writes or reads that object with BinaryFormatter at Application.dataPath + /BinaryFiles/ + song
 * name + MAP.vinyl. Saving converts GameplayData into CustomMusicSaveData before serializing;
 * LoadLevelData reverses both steps, and LoadCustomMusicData returns the stored form directly. The
 * implicit operators on SerializableOnset do each per-onset conversion, and deserialization runs
 * through a binder that limits which types the file may name.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.Runtime.Serialization;

/// <summary>
/// Serializable is required for BinaryFormatter. Neither constructor assigns audioOnsets, so it
/// stays null and onsets are stored only in serialOnsetList.
/// </summary>
[Serializable]
public class CustomMusicSaveData
{
    public string songName;
    public List<SpectralFluxInfo> spectralFluxList = new List<SpectralFluxInfo>();
    public List<Onset> audioOnsets;
    public float clipLength;
    public int numTotalSamples;
    public int sampleRate;
    public List<SerializableOnset> serialOnsetList = new List<SerializableOnset>();

    /// <summary>
    /// Turns runtime onsets into stored copies and copies spectral flux entries into a new list;
    /// song name and clip figures stay at their defaults.
    /// </summary>
    public CustomMusicSaveData(List<Onset> onsets, List<SpectralFluxInfo> spectralInfos)
    {
        for (int i = 0; i < onsets.Count; i++)
        {
            // Add converts each Onset through the implicit operator into a new SerializableOnset.
            serialOnsetList.Add(onsets[i]);
        }
        for (int j = 0; j < spectralInfos.Count; j++)
        {
            spectralFluxList.Add(spectralInfos[j]);
        }
    }

    public CustomMusicSaveData(GameplayData gameData)
    {
        this.songName = gameData.songName;
        // The list itself is assigned, not copied, so both objects share the same spectral flux
        // list.
        this.spectralFluxList = gameData.spectralFluxList;
        this.clipLength = gameData.clipLength;
        this.numTotalSamples = gameData.numTotalSamples;
        this.sampleRate = gameData.sampleRate;
        for(int i = 0; i < gameData.audioOnsets.Count; i++)
        {
            serialOnsetList.Add(gameData.audioOnsets[i]);
        }
    }
}

public class GameplayData
{
    public string songName;
    public List<SpectralFluxInfo> spectralFluxList;
    public List<Onset> audioOnsets;
    public SpectralFluxInfo[] firstFewSamples;
    public float clipLength;
    public int numTotalSamples;
    public int sampleRate;

    /// <summary>
    /// Rebuilds runtime onsets from the stored copies. The spectral flux list is shared with
    /// savedData, and savedData must not be null.
    /// </summary>
    public GameplayData(CustomMusicSaveData savedData)
    {
        this.songName = savedData.songName;
        this.spectralFluxList = savedData.spectralFluxList;
        this.clipLength = savedData.clipLength;
        this.numTotalSamples = savedData.numTotalSamples;
        this.sampleRate = savedData.sampleRate;
        this.audioOnsets = new List<Onset>();
        for(int i = 0; i < savedData.serialOnsetList.Count; i++)
        {
            this.audioOnsets.Add(savedData.serialOnsetList[i]);
        }
    }

    public GameplayData() 
    { }

    /// <summary>
    /// Builds fresh lists from the given ones; song name, clip length, sample counts and rate keep
    /// their defaults.
    /// </summary>
    public GameplayData(List<SerializableOnset> serialOnsetList, List<SpectralFluxInfo> spectralInfos)
    {
        this.audioOnsets = new List<Onset>();
        for (int i = 0; i < serialOnsetList.Count; i++)
        {
            audioOnsets.Add(serialOnsetList[i]);
        }
        this.spectralFluxList = new List<SpectralFluxInfo>();
        for (int j = 0; j < spectralInfos.Count; j++)
        {
            spectralFluxList.Add(spectralInfos[j]);
        }
    }

    /// <summary>
    /// Copies the first 100 spectral flux entries, so spectralFluxList must hold at least 100 or
    /// indexing throws ArgumentOutOfRangeException.
    /// </summary>
    public void setSamples()
    {
        firstFewSamples = new SpectralFluxInfo[100];
        for (int i = 0; i < 100; i++)
        {
            firstFewSamples[i] = this.spectralFluxList[i];
        }
    }
}

/// <summary>
/// Flat mirror of Onset, with its endPosition stored as position through SerializableVector3.
/// leftHit starts true, so onsets built by the Vector3 or empty constructors count as left hits
/// unless set.
/// </summary>
[Serializable]
public class SerializableOnset
{
    public float timeInSong;
    public float spectralFlux;
    public float threshold;
    public float prunedSpectralFlux;
    public float frequency;
    public float pitch;
    public float timeFromLastOnset;
    public float timeToNextOnset;
    public SerializableVector3 position;
    public int rowIndex;
    public int colIndex;
    public float intensity;
    public float speed;
    public int sampleIndex;
    public float avgBPM;
    public bool leftHit = true;

    public SerializableOnset(Vector3 pos)
    {
        this.position = (SerializableVector3)pos;
    }
    public SerializableOnset(float timeInSong, bool left, float spectralFlux, float threshold, float prunedSpectralFlux,
        float frequency, float pitch, float timeFromLastOnset, float timeToNextOnset, Vector3 pos, int rowIndex, int colIndex,
        float intensity, float speed, int sampleIndex, float avgBPM)
    {
        this.timeInSong = timeInSong;
        this.leftHit = left;
        this.spectralFlux = spectralFlux;
        this.threshold = threshold;
        this.prunedSpectralFlux = prunedSpectralFlux;
        this.frequency = frequency;
        this.pitch = pitch;
        this.timeFromLastOnset = timeFromLastOnset;
        this.timeToNextOnset = timeToNextOnset;
        this.position = (SerializableVector3)pos;
        this.rowIndex = rowIndex;
        this.colIndex = colIndex;
        this.intensity = intensity;
        this.speed = speed;
        this.sampleIndex = sampleIndex;
        this.avgBPM = avgBPM;
    }

    public SerializableOnset()
    {
    }

    public SerializableOnset(Onset onset)
    {
        this.timeInSong = onset.timeInSong;
        this.leftHit = onset.leftHit;
        this.spectralFlux = onset.spectralFlux;
        this.threshold = onset.threshold;
        this.prunedSpectralFlux = onset.prunedSpectralFlux;
        this.frequency = onset.frequency;
        this.pitch = onset.pitch;
        this.timeFromLastOnset = onset.timeFromLastOnset;
        this.timeToNextOnset = onset.timeToNextOnset;
        this.position = (SerializableVector3)onset.endPosition;
        this.rowIndex = onset.rowIndex;
        this.colIndex = onset.colIndex;
        this.intensity = onset.intensity;
        this.speed = onset.speed;
        this.sampleIndex = onset.sampleIndex;
        this.avgBPM = onset.avgBPM;
    }
    public static implicit operator SerializableOnset(Onset onset)
    {
        return new SerializableOnset(onset);
    }
    
    public static implicit operator Onset(SerializableOnset serialOn)
    {
        // Onset fields not listed here keep their defaults, so a save and load round trip keeps
        // only these values.
        return new Onset
        {
            timeInSong = serialOn.timeInSong,
            leftHit = serialOn.leftHit,
            spectralFlux = serialOn.spectralFlux,
            threshold = serialOn.threshold,
            prunedSpectralFlux = serialOn.prunedSpectralFlux,
            frequency = serialOn.frequency,
            pitch = serialOn.pitch,
            timeFromLastOnset = serialOn.timeFromLastOnset,
            timeToNextOnset = serialOn.timeToNextOnset,
            endPosition = (Vector3)serialOn.position,
            rowIndex = serialOn.rowIndex,
            colIndex = serialOn.colIndex,
            intensity = serialOn.intensity,
            speed = serialOn.speed,
            sampleIndex = serialOn.sampleIndex,
            avgBPM = serialOn.avgBPM
        };
    }


}
public static class SaveLoadManager
{
    /// <summary>
    /// Appended to Application.dataPath; for a song named Intro the path becomes dataPath +
    /// /BinaryFiles/IntroMAP.vinyl.
    /// </summary>
    static string binaryFolder = "/BinaryFiles/";

    private sealed class SaveDataBinder : SerializationBinder
    {
        /// <summary>
        /// Called by the formatter for each type named in the stream. An unresolvable or disallowed
        /// type throws SerializationException, which ends Deserialize.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Type not allowed in save data: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type, and generics must be List&lt;T&gt; with allowed
        /// arguments, checked recursively: List&lt;SerializableOnset&gt; and int[][] pass, while
        /// Dictionary&lt;string,int&gt; fails. Otherwise only primitives, string and types from the
        /// assembly that defines CustomMusicSaveData are accepted.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() != typeof(List<>))
                {
                    return false;
                }
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }
                return true;
            }
            return type.IsPrimitive || type == typeof(string) || type.Assembly == typeof(CustomMusicSaveData).Assembly;
        }
    }

    public static void SaveCustomMusicData(GameplayData gameData)
    {
        if (Directory.Exists(Application.dataPath + binaryFolder) == false)
        {
            Directory.CreateDirectory(Application.dataPath + binaryFolder);
        }
        BinaryFormatter formatter = new BinaryFormatter();
        string path = Application.dataPath + binaryFolder + gameData.songName + "MAP.vinyl";
        // An existing map is never overwritten; analyzing the same song name again only logs and
        // keeps the first file.
        if (File.Exists(path) == false)
        {
            FileStream fileStream = new FileStream(path, FileMode.Create);
            CustomMusicSaveData toSave = new CustomMusicSaveData(gameData);
            formatter.Serialize(fileStream, toSave);
            fileStream.Close();
        }
        else
        {
            Debug.Log("File already created");
        }

    }

    public static CustomMusicSaveData LoadCustomMusicData(string name)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        // The binder checks each type the file names as the formatter meets it.
        formatter.Binder = new SaveDataBinder();
        string path = Application.dataPath + binaryFolder + name + "MAP.vinyl";
        // Returns null when no map exists for this name, so callers must check the result.
        if (File.Exists(path))
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                fileStream.Position = 0;
                CustomMusicSaveData data = formatter.Deserialize(fileStream) as CustomMusicSaveData;
                Debug.Log("Successfully loaded " + data.songName);
                return data;
            }
        }
        else
        {
            Debug.Log("No such file");
            return null;
        }
    }
    
    public static GameplayData LoadLevelData(string name)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Binder = new SaveDataBinder();
        string path = Application.dataPath + binaryFolder + name + "MAP.vinyl";
        if (File.Exists(path))
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                // Wrapping the loaded object in GameplayData turns its stored onsets back into
                // Onset objects.
                GameplayData data = new GameplayData(formatter.Deserialize(fileStream) as CustomMusicSaveData);
                Debug.LogError("Successfully loaded data for " + data.songName);
                return data;
            }
        }
        else
        {
            Debug.Log("No such file");
            return null;
        }
    }
}
