/*
 * Shows a single-selection open-file dialog filtered to mp3 and wav files, and writes the first
 * chosen path into the title text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FileExplorer : MonoBehaviour {

    public TextMeshProUGUI title;

    public void Start()
    {
    }

    public void FileSelect()
    {
        var extensions = new[] {
            new SFB.ExtensionFilter("Sound Files", "mp3", "wav" ),
        };

        string[] path = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", "", extensions, false);
        if (path != null && path.Length > 0)
        {
            title.text = path[0];
        }
    }

}
