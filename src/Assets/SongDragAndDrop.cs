/*
 * Installs a file drop hook while enabled and sends the first dropped file to the opening menu as
 * if it had been chosen in the file panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using B83.Win32;
using UnityEngine.UI;
using System.IO;
using TMPro;

public class SongDragAndDrop : MonoBehaviour
{
    public List<string> log = new List<string>();
    public OpeningMenu menu;
    void OnEnable()
    {
        UnityDragAndDropHook.InstallHook();
        UnityDragAndDropHook.OnDroppedFiles += OnFiles;
    }
    void OnDisable()
    {
        UnityDragAndDropHook.UninstallHook();
        UnityDragAndDropHook.OnDroppedFiles -= OnFiles;
    }
    private void OnFiles(List<string> aFiles, POINT aPos)
    {
        // Aggregate that keeps its left argument returns the first element: for files x, y, z it
        // yields x.
        string filepath = aFiles.Aggregate((a, b) => a);
        Debug.LogError(filepath);
        string output = filepath + "appended test";
        Debug.LogError(output);
        menu.songPath = filepath;
        menu.songTitle.text = Path.GetFileName(filepath);
        menu.analyzeButton.gameObject.SetActive(false);
        menu.onSongChosen(new[] { filepath });
        log.Add(filepath);
    }
}
