/*
 * Drives the song-selection menu. A file chosen through the file panel, or passed in by another
 * script, is imported as WAV or MP3 into the controller's AudioSource, and the analyze button
 * appears 2.5 seconds after that import finishes. Clicking analyze starts song-data setup and
 * waits for songAnalyzed to be set elsewhere before showing play. Update also shows play once the
 * controller reports canSaveFile. Clicking play saves the onset data, starts the game and hides
 * the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Threading.Tasks;
using System.IO;

public class OpeningMenu : MonoBehaviour
{
    Canvas canvas;
    public GameController controller;
    public AudioImporter importer;
    public string songPath;
    public Button playButton;
    public Button analyzeButton;
    public Button selectButton;
    public TextMeshProUGUI songTitle;
    private bool playTime;
    private bool songLoaded;
    public bool songAnalyzed;
    string audioClipName;
    // Start is called before the first frame update
    void Start()
    {
        canvas = GetComponent<Canvas>();
        playButton.gameObject.SetActive(false);
        analyzeButton.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // playTime makes this a one-time switch, so the button is activated once rather than on
        // every frame.
        if(controller.canSaveFile && playTime == false)
        {
            playButton.gameObject.SetActive(true);
            playTime = true;
        }
    }

    public void onAnalyzeClick()
    {
        controller.setSongName(audioClipName);
        selectButton.gameObject.SetActive(false);
        controller.initializeSongData();
        StartCoroutine(playListen());
        analyzeButton.gameObject.SetActive(false);
    }

    public void OnSelectClick()
    {
        var extensions = new[] {
            new SFB.ExtensionFilter("Sound Files", "mp3", "wav" ),
        };
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", "", extensions, false);
        onSongChosen(paths);
    }

    public void onSongChosen(string[] paths)
    {
        // A cancelled panel returns no paths; otherwise only the first path is used.
        if (paths == null || paths.Length == 0)
        {
            return;
        }
        audioClipName = Path.GetFileNameWithoutExtension(paths[0]);
        songTitle.text = Path.GetFileName(paths[0]);
        songPath = paths[0];
        Task t;
        // The comparison is exact, so only a lowercase .wav extension takes the WAV importer; any
        // other file goes through the MP3 importer.
        if (Path.GetExtension(songPath) == ".wav")
        {
           t = new Task(ImportWav(songPath), true);
        }
        else
        {
            t = new Task(ImportMP3(songPath), true);
        }
        Debug.Log("songName is " + audioClipName);
        StartCoroutine(waitToAnalyze(t));
        // Hiding the button here keeps an earlier song's analyze option from showing until
        // waitToAnalyze sees this import finish.
        analyzeButton.gameObject.SetActive(false);
    }

    IEnumerator playListen()
    {
        while (songAnalyzed == false)
        {
            yield return null;
        }
        playButton.gameObject.SetActive(true);
    }
    IEnumerator waitToAnalyze(Task t)
    {
        while (t.Running == true)
        {
            yield return null;
        }
        yield return new WaitForSeconds(2.5f);
        analyzeButton.gameObject.SetActive(true);
    }

    public void onPlayClick()
    {
        controller.SaveFluxOnsetData();
        controller.beginGame();
        // Disabling the Canvas component hides the menu while this GameObject and its script stay
        // active.
        canvas.enabled = false;
    }

    public void loadSong(string path)
    {
        StartCoroutine(ImportMP3(path));
    }
    public void loadWav(string path)
    {
        StartCoroutine(ImportWav(path));
    }
    public IEnumerator ImportWav(string path)
    {
        WWW www = new WWW("file://" + path);
        yield return www;
        if (www.error != null)
            Debug.Log(www.error);
        else
        {
            controller.audioSource.clip = www.GetAudioClip(false, false);
            // Polls every 0.1 seconds until the clip data is fully loaded before flagging the song
            // as loaded.
            while (controller.audioSource.clip.loadState != AudioDataLoadState.Loaded)
            {
                yield return new WaitForSeconds(0.1f);
            }
            songLoaded = true;
        }
    }

    IEnumerator ImportMP3(string path)
    {
        importer.Import(path);
        Debug.Log("Path is " + path);
        while (importer.isDone == false)
        {
            yield return null;
        }
        controller.audioSource.clip = importer.audioClip;
        songLoaded = true;
    }
}
