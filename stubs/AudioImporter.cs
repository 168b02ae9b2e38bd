// Stand-in for AudioImporter, the MP3 importer component that OpeningMenu uses: Import decodes the
// file with NLayer into an AudioClip.
using System.IO;
using NLayer;
using UnityEngine;

public class AudioImporter : MonoBehaviour
{
    public bool isDone { get; private set; }

    public AudioClip audioClip { get; private set; }

    public void Import(string path)
    {
        isDone = false;
        using (MpegFile file = new MpegFile(path))
        {
            audioClip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), file.Channels, file.SampleRate, file.ReadSamples);
        }
        isDone = true;
    }
}
