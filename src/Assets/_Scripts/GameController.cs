/*
 * Builds a grid of target indicators on a sphere around the origin, turns a song into onset and
 * per-chunk speed data, and spawns targets that fly into grid points in time with each onset. The
 * data comes either from a background thread (channel averaging, 1024-sample Hanning-windowed FFT
 * chunks fed to the static analyzer) or from a saved map loaded by song name, and lands in
 * currentGameData, which spawning, distance and speed lookups all read. Call setSongName, then
 * initializeSongData. After a fresh analysis, SaveFluxOnsetData must succeed before beginGame will
 * start, because beginGame needs fileExists. Update then spawns one onset per frame, and
 * coroutines move each target, flag its beat window and later destroy it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using DSPLib;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;
using TMPro;

public class GameController : MonoBehaviour
{

    float[] realTimeSpectrum;
    AudioAnalyzer realTimeAudioAnalyzer;
    /// <summary>
    /// Copied from the clip on the main thread in initializeSongData before the worker thread
    /// starts; the thread and the threaded index/time helpers read only these copies.
    /// </summary>
    int numChannels;
    int numTotalSamples;
    int sampleRate;
    float clipLength;
    float[] multiChannelSamples;

    /// <summary>
    /// Static, so it outlives the scene reload in restartGame. getEndPosition and getRowFromPitch
    /// read and write its onsets directly.
    /// </summary>
    public static AudioAnalyzer preProcessedAudioAnalyzer;

    public Material leftGridMaterial;
    public Material rightGridMaterial;
    public Material leftBallMaterial;
    public Material rightBallMaterial;
    public Color initialBallColor;
    public Color rightBallColor;
    public Color leftBallColor;
    public float radius = 1;
    public float endAlpha = 68f;
    public float verticalAngle;

    public float horizontalAngle;

    private List<Vector3> spawnPoints;
    public AudioSource audioSource;

    private AudioClip songClip;
    public AudioClip soundEffect;
    public bool realTimeSamples = true;
    public bool preProcessSamples = false;
    public bool outputDataIntensity = false;

    public GameObject targetObject;

    /// <summary>
    /// Halved once in Start and then used as a fraction of moveIntense's progress. The default 0.34
    /// becomes 0.17, so the beat window opens at 83% of the flight.
    /// </summary>
    public float beatBounds = .34f;
    public float thresholdMultiplier = 2.2f;
    public float constantRate = 5.0f;
    public float baseSpeed = 1f;

    private WaitForSeconds gameStartDelay;
    public float startDelay;
    public float spawnDelay = 5f;
    public float targetSecondRange;
    public int targetsPerRange;

    public float minTimeBetweenTargets;

    public bool doneAnalyzing = false;

    public GameObject targetIndicator;

    public float speedMultiplier;

    bool analyzerDone = false;

    float currentTimeCheck = 0;

    float newTimeCheck = 5f;

    bool startBool = false;

    bool startSpawning = false;

    /// <summary>
    /// Gap limits in seconds for getEndPosition: under 0.25 is short, under 0.5 medium, under 1
    /// long, above 1 fully random. A gap of exactly 1 matches no branch and keeps the centre cell.
    /// </summary>
    public float shortTimeThresh = 250f / 1000f;
    public float medTimeThresh = 500f / 1000f;
    public float longTimeThresh = 1 / 1f;

    public int columns;
    public int rows;
    float timecheck = 0;
    int onsetIndex = 0;
    /// <summary>
    /// Set to a number for each branch getEndPosition takes; it is only printed when the analysis
    /// thread catches an exception.
    /// </summary>
    private int lastOneUsed = -1;

    public int currentPostionIndex = 0;

    /// <summary>
    /// Written to TargetMove.handNumber for targets that end on left-tagged or right-tagged grid
    /// cells.
    /// </summary>
    public int leftIdicator = 69;
    public int rightIndicator = 70;

    IEnumerator preOnsetDetector;

    private string debugUpperString = "";
    private string debugLowerString = "";

    System.Random rand = new System.Random();

    public int markIndex = 0;
    List<Vector3> hitMarks;

    private int totalColumns;
    private int totalRows;
     /// <summary>
     /// Indexed [row, column], with rows+1 by columns+1 entries. objectMap is keyed by those same
     /// vectors, so lookups need the exact vector stored here, as carried in each onset's
     /// endPosition. Dictionary.Add throws if two grid points coincide, for example when an angle
     /// is zero.
     /// </summary>
     public Vector3[,] points;
     public Dictionary<Vector3, GameObject> objectMap;

    public Color initialRightColor;
    public Color initialLeftColor;
    public Color initialMiddleColor;

    Color endLeftColor;
    Color endRightColor;

    public float targetAValue = 0;

    public int amountHit = 0;
    public int totalOnsets = 0;

    public float score;
    public List<GameObject> scoreObjects;
    public List<float> scoreAmounts;

    /// <summary>
    /// With columns = 8, middleRightColumn is 4 and middleLeftColumn is 5. These are the two
    /// columns on either side of the left/right tag boundary drawn in spawnArea.
    /// </summary>
    private int middleLeftColumn;
    private int middleRightColumn;

    private float maxPitch;

    /// <summary>
    /// Upper pitch bound for each row, filled by setPitchRows and searched by getRowFromPitch.
    /// </summary>
    private float[] pitchRowThresholds;

    public bool canSaveFile = false;
    CustomMusicSaveData currentLevelData;

    GameplayData currentGameData;

    string songName;

    public float newScore;



    public TextMeshProUGUI displayText;
    private TextMeshProUGUI scoreText;

    public TextMeshProUGUI readyText;

    public Canvas mainMenu;

    public bool fileExists = false;

    public OpeningMenu om;

    private bool levelDone = false;

    public float restartDelay;

    // Use this for initialization
    void Start()
    {
        scoreText = displayText;
        // Integer division: columns = 7 gives 4 and 3, columns = 8 gives 5 and 4.
        middleLeftColumn = (columns / 2) + 1;
        middleRightColumn = (columns / 2);
        // Both ends of each angle range get a point, hence the +1 in each dimension.
        points = new Vector3[rows + 1, columns + 1];
        pitchRowThresholds = new float[rows + 1];
        objectMap = new Dictionary<Vector3, GameObject>();
        // Must run after points and objectMap are allocated, since spawnArea fills both.
        spawnArea();
        initialBallColor = targetObject.GetComponent<Renderer>().sharedMaterial.color;
        // Start runs once per scene load and the scene reload recreates this component, so the
        // halving does not compound.
        beatBounds = beatBounds / 2;
        audioSource = GetComponent<AudioSource>();
        string path;

        path = Application.dataPath + "/BinaryFiles/" + songName + "MAP.vinyl";
        hitMarks = new List<Vector3>();

        // Cached for waitToStart, which waits this long between enabling spawning and starting
        // playback.
        gameStartDelay = new WaitForSeconds(startDelay);
        if (realTimeSamples == true)
        {
            realTimeSpectrum = new float[1024];
            realTimeAudioAnalyzer = new AudioAnalyzer();
            sampleRate = AudioSettings.outputSampleRate;
        }

    }

    /// <summary>
    /// Must be called before initializeSongData or getSavedGameData: the map file path and the load
    /// key are both built from this name.
    /// </summary>
    public void setSongName(string name)
    {
        songName = name;
    }

    /// <summary>
    /// Does nothing unless preProcessSamples is set. If a map file for the song exists, it loads
    /// that file. Otherwise it captures the clip's samples and starts analysis on a worker thread,
    /// which signals completion only through flags.
    /// </summary>
    public void initializeSongData()
    {
        string path;
        path = Application.dataPath + "/BinaryFiles/" + songName + "MAP.vinyl";

        if (preProcessSamples == true)
        {
            if (!File.Exists(path))
            {
                // The analyzer takes this controller's tuning values and a reference to the
                // controller itself before any samples reach it.
                preProcessedAudioAnalyzer = new AudioAnalyzer();
                preProcessedAudioAnalyzer.speedMult = speedMultiplier;
                preProcessedAudioAnalyzer.thresholdMultiplier = thresholdMultiplier;
                preProcessedAudioAnalyzer.controller = this;
                preProcessedAudioAnalyzer.constantSpeed = constantRate;
                preProcessedAudioAnalyzer.targetsPerRange = targetsPerRange;
                preProcessedAudioAnalyzer.targetTimeRange = targetSecondRange;
                preProcessedAudioAnalyzer.minTimeBetweenTargets = minTimeBetweenTargets;

                // Interleaved buffer holding every channel. A stereo clip with 44100 samples per
                // channel needs 88200 floats.
                multiChannelSamples = new float[audioSource.clip.samples * audioSource.clip.channels];
                numChannels = audioSource.clip.channels;
                numTotalSamples = audioSource.clip.samples;
                clipLength = audioSource.clip.length;
                sampleRate = audioSource.clip.frequency;
                preProcessedAudioAnalyzer.sampleRate = sampleRate;

                // Filled here on the main thread before the thread starts, because
                // getFullSpectrumThreaded reads this buffer and does not call the clip itself.
                audioSource.clip.GetData(multiChannelSamples, 0);
                UnityEngine.Debug.Log("GetData done");

                // The thread is not joined. Completion is seen through doneAnalyzing, canSaveFile
                // and om.songAnalyzed being set at its end.
                Thread loadingThread = new Thread(new ThreadStart(getFullSpectrumThreaded));
                UnityEngine.Debug.Log("Starting Background Thread");
                loadingThread.Start();
            }
            else
            {
                // A saved map counts as already written, so beginGame may start and
                // SaveFluxOnsetData will not write it again.
                fileExists = true;
                canSaveFile = true;
                getSavedGameData();
                om.songAnalyzed = true;
                //initialize with saved data
            }
        }
    }



    public void setStart()
    {
        startBool = true;
    }


    /// <summary>
    /// The index is an accuracy level (0 or 1 from moveIntense, 2 from deathDelay) and must be
    /// within scoreAmounts.
    /// </summary>
    public void UpdateScore(int accurracyIndex)
    {
        newScore += scoreAmounts[accurracyIndex];
        scoreText.text = "" + newScore;

    }

    /// <summary>
    /// Reloading the active scene re-runs Start and rebuilds the grid. The static analyzer is kept
    /// across the reload.
    /// </summary>
    IEnumerator restartGame()
    {
        WaitForSeconds delay = new WaitForSeconds(restartDelay);
        Debug.Log("Starting restart delay");
        yield return delay;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Places (rows+1)×(columns+1) indicators at distance radius using spherical coordinates. The
    /// polar angle starts at 90+verticalAngle/2, below the horizon, and shrinks per row, so row 0
    /// is lowest. The azimuth runs from 90-horizontalAngle/2 across the +z side, so column 0 is on
    /// +x. With horizontalAngle = 90 and columns = 4, the azimuths are 45, 67.5, 90, 112.5 and 135
    /// degrees.
    /// </summary>
    void spawnArea()
    {
        //creates the sphere area at 1 unit away
        float firstCol;
        float firstRow;
        firstCol = 90 - horizontalAngle / 2;
        firstRow = 90 + verticalAngle / 2;
        float curCol = firstCol;

        float rowSpace = verticalAngle / rows;
        float colSpace = horizontalAngle / columns;
        for (int i = 0; i <= rows; i++)
        {
            if (i > 0)
            {
                firstRow -= rowSpace;
            }
            for (int j = 0; j <= columns; j++)
            {
                if (j == 0)
                {
                    curCol = firstCol;
                }
                else
                {
                    curCol += colSpace;
                }
                float xCoord;
                float yCoord;
                float zCoord;
                Vector3 rotPos;
                xCoord = radius * Mathf.Sin(Mathf.Deg2Rad * firstRow) * Mathf.Cos(Mathf.Deg2Rad * curCol);
                yCoord = radius * Mathf.Cos(firstRow * Mathf.Deg2Rad);
                zCoord = radius * Mathf.Sin(Mathf.Deg2Rad * firstRow) * Mathf.Sin(Mathf.Deg2Rad * curCol);
                rotPos = new Vector3(xCoord, yCoord, zCoord);
                GameObject temp;
                // FromToRotation points each indicator's up axis outward along its radial
                // direction.
                temp = Instantiate(targetIndicator, rotPos, Quaternion.FromToRotation(Vector3.up, rotPos));

                points[i, j] = rotPos;
                objectMap.Add(rotPos, temp);

                // Columns above columns/2 (the −x side) are tagged left, and columns/2 and below
                // are tagged right. Every indicator starts at alpha 0 and only becomes visible as
                // a target approaches it in moveIntense.
                if (j > columns / 2)
                {
                    temp.GetComponent<Renderer>().material = leftGridMaterial;
                    temp.GetComponent<Renderer>().material.SetFloat("_alpha", 0);
                    temp.gameObject.tag = "leftBound";
                }
                else if (j == columns / 2)
                {

                    temp.gameObject.tag = "rightBound";
                    temp.GetComponent<Renderer>().material = rightGridMaterial;
                    temp.GetComponent<Renderer>().material.SetFloat("_alpha", 0);
                }
                else
                {
                    temp.gameObject.tag = "rightBound";
                    temp.GetComponent<Renderer>().material = rightGridMaterial;
                    temp.GetComponent<Renderer>().material.SetFloat("_alpha", 0);

                }
            }
        }
    }

    void Update()
    {
        // analyzerDone is raised by waitToStart after startDelay. It starts playback once and is
        // cleared at once so Play is not called every frame.
        if (preProcessSamples == true)
        {
            if (analyzerDone == true)
            {
                Debug.Log("Now Playing");
                audioSource.Play();
                analyzerDone = false;
            }

            if (startSpawning == true)
            {
                // During playback the clock is song time plus startDelay. Before playback it
                // counts up from zero frame by frame, reaching roughly startDelay when the song
                // starts. The check below therefore spawns each onset spawnDelay seconds before
                // it. With startDelay 3, spawnDelay 5 and an onset at 6 s, it spawns once the song
                // reaches 1 s.
                if (audioSource.isPlaying)
                {
                    newTimeCheck = audioSource.time + spawnDelay;
                    currentTimeCheck = audioSource.time + startDelay;
                }
                else
                {
                    timecheck += Time.deltaTime;
                    currentTimeCheck += Time.deltaTime;
                }

                // An if rather than a loop: at most one onset spawns per frame, so several onsets
                // due together spawn on successive frames.
                if (onsetIndex < currentGameData.audioOnsets.Count && currentTimeCheck >= startDelay + currentGameData.audioOnsets[onsetIndex].timeInSong - spawnDelay)
                {
                    int sampleIndex;
                    Vector3 endPosition;
                    sampleIndex = currentGameData.audioOnsets[onsetIndex].sampleIndex;
                    endPosition = currentGameData.audioOnsets[onsetIndex].endPosition;
                    hitMarks.Add(endPosition);

                    GameObject temp;

                    if (!audioSource.isPlaying)
                    {

                        // Seconds left before playback. The starting distance covers that wait at
                        // constantRate plus the distance the flux speeds carry a target from song
                        // start to the onset's chunk. With 2 s left and constantRate 5, that is 10
                        // units plus the flux distance. The target is placed that far beyond its
                        // grid point along the same ray.
                        float timeTillAudio = startDelay - currentTimeCheck;
                        Debug.Log("Song starts in " + timeTillAudio + " seconds");
                        float testDistance = (constantRate) * timeTillAudio + getTotalDistance(0, sampleIndex);
                        Vector3 spawnPoint = endPosition + (endPosition.normalized) * (testDistance);



                        // Facing −position turns the target toward the origin, where the grid is
                        // centred.
                        temp = Instantiate(targetObject, spawnPoint, Quaternion.LookRotation(-(spawnPoint.normalized)));

                        temp.AddComponent<TargetMove>();

                        // The hand and ball material follow the tag of the destination indicator.
                        // UnityEngine.Random.Range(1, 3) on ints returns 1 or 2, so a middle cell
                        // picks either side with the indicator recoloured to match.
                        if (objectMap[endPosition].tag == "leftBound")
                        {

                            temp.GetComponent<Renderer>().material = leftBallMaterial;
                            temp.GetComponent<TargetMove>().handNumber = leftIdicator;
                        }
                        else if (objectMap[endPosition].tag == "rightBound")
                        {

                            temp.GetComponent<Renderer>().material = rightBallMaterial;
                            temp.GetComponent<TargetMove>().handNumber = rightIndicator;
                        }
                        else if (objectMap[endPosition].tag == "middleBound")
                        {
                            int switchNum = UnityEngine.Random.Range(1, 3);
                            switch (switchNum)
                            {
                                case 1:
                                    temp.GetComponent<Renderer>().material = leftBallMaterial;
                                    temp.GetComponent<TargetMove>().handNumber = leftIdicator;
                                    objectMap[endPosition].GetComponent<Renderer>().material = leftGridMaterial;
                                    break;
                                case 2:
                                    temp.GetComponent<Renderer>().material = rightBallMaterial;
                                    temp.GetComponent<TargetMove>().handNumber = rightIndicator;
                                    objectMap[endPosition].GetComponent<Renderer>().material = rightGridMaterial;
                                    break;
                            }

                        }
                        // initialDistance is the reference for the glow and indicator alpha ratio
                        // in moveIntense.
                        temp.GetComponent<TargetMove>().curDistance = testDistance;
                        temp.GetComponent<TargetMove>().initialDistance = testDistance;
                        temp.GetComponent<Renderer>().material.color = initialBallColor;
                        temp.GetComponent<TargetMove>().SetDestination(endPosition);

                        // The target moves at constant speed until playback starts, then hands
                        // over to moveIntense with the onset's song time as duration, so it keeps
                        // moving until the onset is reached in song time.
                        startPreSoundMovement(temp, timeTillAudio, currentGameData.audioOnsets[onsetIndex].timeInSong, endPosition);
                    }
                    else
                    {
                        // Distance from the chunk now playing to the onset's chunk. moveIntense
                        // moves the target using the same per-chunk speeds, so it covers that
                        // distance as the song reaches the onset.
                        float curDistance = getTotalDistance(getIndexFromTime(audioSource.time), sampleIndex);
                        Vector3 spawnPoint = endPosition + (endPosition.normalized) * (curDistance);
                        temp = Instantiate(targetObject, spawnPoint, Quaternion.LookRotation(-(spawnPoint.normalized)));
                        temp.AddComponent<TargetMove>();
                        if (objectMap[endPosition].tag == "leftBound")
                        {
                            temp.GetComponent<Renderer>().material = leftBallMaterial;
                            temp.GetComponent<TargetMove>().handNumber = leftIdicator;
                        }
                        else if (objectMap[endPosition].tag == "rightBound")
                        {

                            temp.GetComponent<Renderer>().material = rightBallMaterial;
                            temp.GetComponent<TargetMove>().handNumber = rightIndicator;
                        }

                        temp.GetComponent<Renderer>().material.color = initialBallColor;
                        temp.GetComponent<TargetMove>().curDistance = curDistance;
                        temp.GetComponent<TargetMove>().initialDistance = curDistance;
                        temp.GetComponent<TargetMove>().controller = this;
                        temp.GetComponent<TargetMove>().SetDestination(endPosition);
                        startIntenseMovement(temp, spawnDelay, endPosition);

                    }

                    onsetIndex++;
                }

                // The level ends when audio has stopped and spawning has reached the last ten
                // onsets; levelDone makes the restart happen once. With ten or fewer onsets this
                // holds from the first spawning frame, before playback starts.
                if (audioSource.isPlaying == false && startSpawning == true && onsetIndex >= currentGameData.audioOnsets.Count - 10 && levelDone == false)
                {
                    levelDone = true;
                    StartCoroutine(restartGame());
                }
            }
        }
    }




    /// <summary>
    /// Chooses the grid cell for onset curIndex from the gap since the previous onset. It reads
    /// onset curIndex−1, so curIndex must be at least 1. It writes the chosen side, column and row
    /// back onto the onset so the next call can build on them. Shorter gaps keep the new cell
    /// closer to the last one.
    /// </summary>
    public Vector3 getEndPosition(float timeSince, int curIndex)
    {
        int row = rows / 2;
        int col = columns / 2;
        int lastRow = preProcessedAudioAnalyzer.audioOnsets[curIndex - 1].rowIndex;
        Boolean lastLeftHit = preProcessedAudioAnalyzer.audioOnsets[curIndex - 1].leftHit;


        /*  
         Since the time between every onset can be very small for these bursts, the spatial off-set is kept very small by choosing a random neighbor (up or down) from the previous targets row.
         The col index is set depending on what side was last played. This pattern allows for the player to flick to an adjacent indicator very quickly and smoothly.
         */
        if (timeSince < shortTimeThresh)
        {

            if (lastLeftHit == true)
            {
                col = middleLeftColumn;
                preProcessedAudioAnalyzer.audioOnsets[curIndex].leftHit = false;
            }
            else
            {
                col = middleRightColumn;
                preProcessedAudioAnalyzer.audioOnsets[curIndex].leftHit = true;
            }

            // System.Random.Next(1, 3) returns 1 or 2. At the top or bottom row, the move that
            // would leave the grid keeps the same row instead.
            int general = rand.Next(1, 3);
            switch (general)
            {
                //Up a row
                case 1:
                    if (lastRow < rows)
                    {
                        row = lastRow + 1;
                        break;
                    }
                    else
                    {
                        row = lastRow;
                        break;
                    }
               
                //Down a row
                case 2:
                    if (lastRow > 0)
                    {
                        row = lastRow - 1;
                        break;
                    }
                    else
                    {
                        row = lastRow;
                        break;
                    }
            }
        }
        else if (timeSince < medTimeThresh)
        {
            int upperRow = rows / 2;
            int lowerRow = 0;

            if (lastLeftHit == true)
            {
                lastOneUsed = 0;
                // After a left hit, pick an inner right column, from middleRightColumn/2 to
                // middleRightColumn; otherwise pick an inner left column. With columns = 8 these
                // are 2–4 and 5–7.
                col = rand.Next(middleRightColumn / 2, middleRightColumn + 1);
                preProcessedAudioAnalyzer.audioOnsets[curIndex].leftHit = false;
            }
            else
            {
                lastOneUsed = 1;
                col = rand.Next(middleLeftColumn, middleLeftColumn + columns /2 / 2 + 1);
                preProcessedAudioAnalyzer.audioOnsets[curIndex].leftHit = true;
            }

            // Next's upper bound is exclusive. With rows = 6 and lastRow = 2, upperRow is 5, so
            // rows 0–4; a last row above the middle allows rows 3–6.
            if (lastRow <= rows / 2)
            {
                upperRow = lastRow + upperRow;
                lowerRow = 0;
            }
            else
            {
                upperRow = rows + 1;
                lowerRow = rows/2;
            }
            lastOneUsed = 2;
            row = rand.Next(lowerRow, upperRow);

        }
        else if (timeSince < longTimeThresh)
        {
            int upperRow = rows / 2;
            int lowerRow = 0;

            // The side is random here, and the previous side only sets the width. With columns =
            // 8, a left pick spans 5–8 after a left hit and 5–7 otherwise, and a right pick spans
            // 2–4 after a left hit and 0–4 otherwise.
            int leftOrRight = rand.Next(1, 3);
            switch (leftOrRight)
            {
                case 1:
                    if (lastLeftHit == true)
                    {
                        lastOneUsed = 3;
                        col = rand.Next(middleLeftColumn, columns + 1);
                    }
                    else
                    {
                        lastOneUsed = 4;
                        col = rand.Next(middleLeftColumn, middleLeftColumn + columns / 2 / 2 + 1);
                    }
                    preProcessedAudioAnalyzer.audioOnsets[curIndex].leftHit = true;
                    break;

                case 2:
                    if (lastLeftHit == true)
                    {
                        lastOneUsed = 5;
                        col = rand.Next(middleRightColumn / 2, middleRightColumn + 1);
                    }
                    else
                    {
                        lastOneUsed = 6;
                        col = rand.Next(0, middleRightColumn + 1);
                    }
                    preProcessedAudioAnalyzer.audioOnsets[curIndex].leftHit = false;
                    break;
            }

            // Same as the medium case, except that above the middle the lower bound follows the
            // last row: with rows = 6 and lastRow = 5, the result is rows 2–6.
            if (lastRow <= rows / 2)
            {
                upperRow = lastRow + upperRow;
                lowerRow = 0;
            }
            else
            {
                upperRow = rows + 1;
                lowerRow = lastRow - rows / 2;
            }

            lastOneUsed = 7;
            row = rand.Next(lowerRow, upperRow);





        }
        else if (timeSince > longTimeThresh)
        {
            //fully random for a long time span with middle switch.
            row = rand.Next(0, rows + 1);
            col = rand.Next(0, columns + 1);


            // The side is derived from the random column using the same boundary as the grid tags.
            if (col > middleRightColumn)
            {
                preProcessedAudioAnalyzer.audioOnsets[curIndex].leftHit = true;
            }
            else
            {
                preProcessedAudioAnalyzer.audioOnsets[curIndex].leftHit = false;
            }

        }

        // Any out-of-range index is mapped to the last column or row, so points[row, col] cannot
        // throw.
        if (col > columns || col < 0)
        {
            col = columns;
        }

        if (row > rows || row < 0)
        {
            row = rows;
        }

        // The next call reads this row as its lastRow.
        preProcessedAudioAnalyzer.audioOnsets[curIndex].colIndex = col;
        preProcessedAudioAnalyzer.audioOnsets[curIndex].rowIndex = row;
        return points[row, col];
    }

    /// <summary>
    /// Returns the first row whose threshold is above the onset's pitch. With thresholds 10, 20 …
    /// 70, a pitch of 25 gives row 2. A pitch at or above every threshold keeps the default 1, as
    /// does any non-negative pitch before setPitchRows has run.
    /// </summary>
    public int getRowFromPitch(int curIndex)
    {
        int row = 1;

        for (int i = 0; i < pitchRowThresholds.Length; i++)
        {
            if (preProcessedAudioAnalyzer.audioOnsets[curIndex].pitch < pitchRowThresholds[i])
            {
                row = i;
                break;
            }

        }


        return row;
    }

    void setPitchRows()
    {
        // Splits 0…maxPitch into rows+1 equal bands, so the last threshold equals maxPitch.
        // maxPitch 70 with rows = 6 gives a step of 10.
        float pitchStep = preProcessedAudioAnalyzer.maxPitch/(rows+1);
        for (int i = 0; i < pitchRowThresholds.Length; i++)
        {
            pitchRowThresholds[i] = (i+1) * pitchStep;

            Debug.Log("Pitch range " + (i+1) + " is " + pitchRowThresholds[i]);
        }
    }

    void startPreSoundMovement(GameObject obj, float duration, float fasterDuration, Vector3 endPoint)
    {
        StartCoroutine(preSoundMovement(obj, duration, fasterDuration, endPoint));
    }


    /// <summary>
    /// The timer measures progress from 0 to 1 over duration, while the distance moved each frame
    /// comes from constantRate. A duration of zero ends the loop after one frame, and a negative
    /// one makes the timer fall so the loop never finishes.
    /// </summary>
    IEnumerator preSoundMovement(GameObject obj, float duration, float faster, Vector3 endPoint)
    {
        float timer = 0f;
        float rate = 1 / duration;

        while (timer < 1f)
        {
            timer += Time.deltaTime * rate;
            obj.transform.position = Vector3.MoveTowards(obj.transform.position, endPoint, constantRate * Time.deltaTime);
            yield return null;
        }


        // Set here before handover so targets spawned before playback also get the controller
        // reference.
        obj.GetComponent<TargetMove>().controller = this;
        StartCoroutine(moveIntense(obj, faster, endPoint));

    }

    void startIntenseMovement(GameObject obj, float duration, Vector3 endPoint)
    {
        StartCoroutine(moveIntense(obj, duration, endPoint));
    }
    /// <summary>
    /// Moves the target each frame by the flux speed at the current playback time. Past
    /// 1−beatBounds of the duration it marks the target on-beat at accuracy 0, and in the last half
    /// of that window at accuracy 1. With beatBounds 0.17 and duration 5, the window covers the
    /// last 0.85 s and accuracy 1 the last 0.425 s. Glow and indicator alpha rise as the remaining
    /// share of the starting distance falls.
    /// </summary>
    IEnumerator moveIntense(GameObject obj, float duration, Vector3 endPoint)
    {
        float timer = 0f;
        float rate = 1 / duration;

        while (timer < 1f)
        {
            // Unity compares destroyed objects equal to null, so a target removed elsewhere ends
            // the loop early.
            if (obj != null)
            {
                timer += Time.deltaTime * rate;

                if (timer > 1 - beatBounds)
                {
                        obj.GetComponent<TargetMove>().onBeat = true;
                        obj.GetComponent<TargetMove>().SetAccuracyAmount(0);
                       
                        if (timer > 1 - beatBounds / 2)
                        {
                            obj.GetComponent<TargetMove>().SetAccuracyAmount(1);
                        }
                }
                
                obj.transform.position = Vector3.MoveTowards(obj.transform.position, endPoint, getIntensitySpeed() * Time.deltaTime);
                obj.GetComponent<TargetMove>().curDistance = Vector3.Distance(obj.transform.position, endPoint);
                float percentDistance = (obj.GetComponent<TargetMove>().curDistance / obj.GetComponent<TargetMove>().initialDistance);
                obj.GetComponent<Renderer>().material.SetFloat("_glowEffect", (1 - percentDistance));
                objectMap[endPoint].GetComponent<Renderer>().material.SetFloat("_alpha", (1 - percentDistance));
                yield return null;
            }
            else
            {
                break;
            }


        }
        // The destination indicator is always hidden and the counters always advance. Only a
        // target that still exists gets the delayed destroy.
        if (obj != null)
        {
            StartCoroutine(deathDelay(obj, beatBounds));
        }

        resetIndicator(endPoint);

        currentPostionIndex++;
        markIndex++;
    }

    /// <summary>
    /// Lasts duration×2.25 seconds. After 40% of that, any accuracy below 2 becomes 2, then the
    /// target is destroyed. With beatBounds 0.17, the target lives 0.3825 s and is downgraded after
    /// about 0.153 s.
    /// </summary>
    IEnumerator deathDelay(GameObject target, float duration)
    {
        float timer = 0;
        float rate = 1 / (duration * 2.25f);
        while (timer < 1f)
        {
            timer += Time.deltaTime * rate;
            if (timer >= .4f)
            {
                if (target.GetComponent<TargetMove>().getAccuracy() < 2)
                {
                    target.GetComponent<TargetMove>().SetAccuracyAmount(2);
                }
            }

            yield return null;
        }
        Destroy(target.gameObject);



    }
    
    public void resetIndicator(Vector3 endPoint)
    {
        objectMap[endPoint].GetComponent<Renderer>().material.SetFloat("_alpha", 0);
    }

    /// <summary>
    /// Root-mean-square of 512 spectrum bins from the playing source, taken with a Hanning window.
    /// </summary>
    float getIntensityRealTime()
    {
        float rms = 0;

        float[] spectrum = new float[512];
        audioSource.GetSpectrumData(spectrum, 0, FFTWindow.Hanning);
        for (int i = 0; i < spectrum.Length; i++)
        {
            rms += spectrum[i] * spectrum[i];
        }

        rms = rms / spectrum.Length;

        rms = Mathf.Sqrt(rms);

        return rms;
    }

    /// <summary>
    /// Reads the speed of the flux chunk now playing, the same per-chunk speed getTotalDistance
    /// adds up.
    /// </summary>
    public float getIntensitySpeed()
    {
        return currentGameData.spectralFluxList[getIndexFromTime(audioSource.time)].speed;
    }

    IEnumerator waitToStart()
    {
        startSpawning = true;
        yield return gameStartDelay;
        analyzerDone = true;
    }

    public void beginGame()
    {
        if (startSpawning == false && fileExists == true)
        {
            Debug.LogError("Game is about to begin");

            StartCoroutine(waitToStart());
            mainMenu.enabled = false;
        }
    }


    public float getSampleTimeFromSampleIndex(int index)
    {
        return sampleRate * index;
    }

    /// <summary>
    /// Converts time to a sample index, then to a 1024-sample FFT chunk index. At 44100 Hz, 2 s is
    /// sample 88200 and integer division gives chunk 86. It uses currentGameData, so it works for
    /// loaded maps as well as fresh analyses.
    /// </summary>
    public int getIndexFromTime(float curTime)
    {
        float sampleDuration;
        sampleDuration = (currentGameData.clipLength / currentGameData.numTotalSamples);

        return Mathf.FloorToInt(curTime / (sampleDuration)) / 1024;
    }

    /// <summary>
    /// Seconds at a sample index: sample 44100 at 44100 Hz is 1 s.
    /// </summary>
    public float getTimeFromIndex(int index)
    {
        return (1.0f / (currentGameData.sampleRate) * index);

    }

    private float getSpeed(int index)
    {
        return preProcessedAudioAnalyzer.spectralFluxSamples[index].intensity * speedMultiplier * baseSpeed;
    }

    /// <summary>
    /// Distance a target covers over chunks [startIndex, endIndex) when moving at each chunk's
    /// speed for that chunk's length. An empty or reversed range gives 0. If an index is out of
    /// range, the exception is logged and the sum so far is returned.
    /// </summary>
    float getTotalDistance(int startIndex, int endIndex)
    {
        float totalDistance = 0;
        try
        {
            for (int i = startIndex; i < endIndex; i++)
            {
                totalDistance += currentGameData.spectralFluxList[i].speed * currentGameData.spectralFluxList[i].lengthOfSample;
            }

        }
        catch (Exception e)
        {
            Debug.Log(e);
            Debug.Log("start: " + startIndex + "  end: " + endIndex);
        }

        return totalDistance;
    }

    /// <summary>
    /// Root-mean-square of the values. An empty array divides zero by zero and gives NaN.
    /// </summary>
    private float getIntensityAtThread(float[] spectrum)
    {
        float rms = 0;

        for (int i = 0; i < spectrum.Length; i++)
        {
            rms += spectrum[i] * spectrum[i];
        }

        rms = rms / spectrum.Length;

        rms = Mathf.Sqrt(rms);

        return rms;
    }

    /// <summary>
    /// Bundles the analyzer's flux samples and onsets with the clip metadata captured before the
    /// thread started, and is called from the worker thread once analysis ends.
    /// </summary>
    void makeCurrentGameplayData()
    {
        currentGameData = new GameplayData();
        currentGameData.songName = songName;
        currentGameData.spectralFluxList = preProcessedAudioAnalyzer.spectralFluxSamples;
        currentGameData.audioOnsets = preProcessedAudioAnalyzer.audioOnsets;
        currentGameData.setSamples();
        currentGameData.clipLength = clipLength;
        currentGameData.numTotalSamples = numTotalSamples;
        currentGameData.sampleRate = sampleRate;
    }

    /// <summary>
    /// A successful load also raises startBool. A missing map leaves currentGameData null and only
    /// logs.
    /// </summary>
    public void getSavedGameData()
    {
        currentGameData = SaveLoadManager.LoadLevelData(songName);
        if (currentGameData != null)
        {
            startBool = true;
        }
        else
        {
            Debug.Log("No such data");
        }
    }

    /// <summary>
    /// Writes the map at most once, and only after canSaveFile is raised by a finished analysis or
    /// a load. Setting fileExists is what lets beginGame proceed after a fresh analysis.
    /// </summary>
    public void SaveFluxOnsetData()
    {
        
        if (fileExists == false)
        {
            if (canSaveFile == true)
            {
                SaveLoadManager.SaveCustomMusicData(currentGameData);
                fileExists = true;
            }

            else
            {
                Debug.Log("Not Done Analyzing");
            }

        }

    }

    /// <summary>
    /// Same maths as getIndexFromTime, but using fields captured before the thread started, since
    /// currentGameData does not exist yet during analysis.
    /// </summary>
    public int getThreadedIndexFromTime(float curTime)
    {
        float sampleDuration;
        sampleDuration = (clipLength / numTotalSamples);

        return Mathf.FloorToInt(curTime / (sampleDuration)) / 1024;
    }

    public float getThreadedTimeFromIndex(int index)
    {
        return (1.0f / (sampleRate) * index);

    }

    /// <summary>
    /// Runs on the worker thread. It averages the channels to mono, splits the result into
    /// 1024-sample chunks, Hanning-windows and transforms each chunk, then passes the magnitudes,
    /// start time and intensity to the analyzer. At the end it publishes the gameplay data and
    /// raises the completion flags.
    /// </summary>
    public void getFullSpectrumThreaded()
    {
        try
        {
            float[] multiChannel = multiChannelSamples;

            float[] allSamples = new float[numTotalSamples];
            int counter = 0;
            float sampledSum = 0;
            // Averages each interleaved frame. A stereo pair of 0.2 and 0.4 gives 0.3. The buffer
            // must hold numTotalSamples×numChannels values.
            for (int n = 0; n < multiChannel.Length; n++)
            {
                sampledSum += multiChannel[n];

                if ((n + 1) % numChannels == 0)
                {
                    allSamples[counter] = sampledSum / numChannels;
                    counter++;
                    sampledSum = 0;
                }
            }

            Debug.Log("Combine Channels done");

            Debug.Log(allSamples.Length);

            int fftSize = 1024;

            // Integer division drops the tail. 100000 samples give 97 chunks, and the last 672
            // samples are not analysed.
            int fftNum = allSamples.Length / fftSize;

            FFT fft = new FFT();
            fft.Initialize((uint)fftSize);

            Debug.Log(string.Format("Processing {0} time domain samples for FFT", fftNum));
            double[] sampleChunk = new double[fftSize];
            for (int i = 0; i < fftNum; i++)
            {
                Array.Copy(allSamples, i * fftSize, sampleChunk, 0, fftSize);

                // Window correction undoes the amplitude loss caused by the window, so magnitudes
                // are comparable to an unwindowed signal.
                double[] window = DSPLib.DSP.Window.Coefficients(DSPLib.DSP.Window.Type.Hanning, (uint)fftSize);
                double[] scaledSpectrumChunk = DSPLib.DSP.Math.Multiply(sampleChunk, window);
                double windowCorrection = DSPLib.DSP.Window.ScaleFactor.Signal(window);

                //Perform the FFT and convert output (complex numbers) to Magnitude
                double[] fftSpectrum = fft.Execute(scaledSpectrumChunk);
                double[] scaledFFTSpectrum = DSPLib.DSP.ConvertComplex.ToMagnitude(fftSpectrum);

                scaledFFTSpectrum = DSPLib.DSP.Math.Multiply(scaledFFTSpectrum, windowCorrection);

                //Calculate new index based on timestamp instead of getting low pass
                float timeStamp = getThreadedTimeFromIndex(i) * fftSize;


                // By default the intensity is the RMS of the magnitude spectrum. With
                // outputDataIntensity set, it is the RMS of the raw chunk before windowing.
                float intensity = 0;
                if (outputDataIntensity == false)
                {
                    intensity = getIntensityAtThread(Array.ConvertAll(scaledFFTSpectrum, x => (float)x));
                }
                else
                {
                    intensity = getIntensityAtThread(Array.ConvertAll(sampleChunk, x => (float)x));
                }

                // The timestamp is the chunk's start time, i×1024/sampleRate. Chunk 86 at 44100 Hz
                // starts at about 1.997 s.
                preProcessedAudioAnalyzer.analyzeSpectrum(Array.ConvertAll(scaledFFTSpectrum, x => (float)x), timeStamp, intensity);
            }

            Debug.Log("Spectrum Analysis done");

            Debug.LogError("Background Thread Completed");

            // These flags are how the main thread learns that analysis has finished. The score
            // uses integer division, so 3 hits of 10 gives 0. With zero onsets that division
            // throws, and the flags after it are never set.
            makeCurrentGameplayData();
            totalOnsets = preProcessedAudioAnalyzer.audioOnsets.Count;
            score = (amountHit / totalOnsets);
            startBool = true;
            doneAnalyzing = true;
            canSaveFile = true;
            om.songAnalyzed = true;

        }
        catch (Exception ex)
        {

            // Any failure is logged together with the last getEndPosition branch, and the thread
            // ends without raising the completion flags.
            Debug.Log(ex.ToString());
            Debug.Log("last num: " + lastOneUsed);
            Debug.Log(debugUpperString);
            Debug.Log(debugLowerString);

        }

    }
}
