/*
 * Builds the game's scene in code. It sets up a GameController with its tuning values, target and
 * score prefabs and materials, a menu canvas with importer, buttons, drag-and-drop and file
 * explorer, and two raycast shooter hands. Load registers the constructor as the Game scene's
 * builder and runs one frame, at whose end SceneManager destroys every object and calls the
 * builder, which stores the new scene in current. fire aims a hand and pulls its trigger, which
 * reads as down only in the following frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Valve.VR;

// The game's scene, built in code as the Unity scene would hold it, with inspector values that play.
public class GameScene
{
    public const string sceneName = "Game";

    /// <summary>
    /// Set by the builder each time the Game scene is built, so a later LoadScene(sceneName)
    /// replaces it with a fresh instance and fresh objects.
    /// </summary>
    public static GameScene current;

    public GameController controller;
    public OpeningMenu menu;
    public FileExplorer fileExplorer;
    public RaycastVRShooter leftHand;
    public RaycastVRShooter rightHand;
    /// <summary>
    /// Both hands share this one action; it keys pulls by input source, so each hand's trigger is
    /// tracked apart.
    /// </summary>
    public SteamVR_Action_Boolean fireAction = new SteamVR_Action_Boolean();

    // Registers the builder with the SceneManager and loads the scene at the end of a first frame.
    public static void Load()
    {
        // The lambda runs only when SceneManager.LoadPending builds the scene, not here.
        SceneManager.Register(sceneName, () => current = new GameScene());
        SceneManager.LoadScene(sceneName);
        // A zero-length frame. Time does not advance, and at its end LoadPending destroys existing
        // objects, clears coroutines and pending destroys, and runs the builder; Start and Update
        // of the new behaviours first run in the next RunFrame.
        Host.RunFrame(0f);
    }

    GameScene()
    {
        Material leftGrid = new Material { color = new Color(0.2f, 0.4f, 1f, 0f) };
        Material rightGrid = new Material { color = new Color(1f, 0.3f, 0.2f, 0f) };
        // Created as a prefab, so it is not in Host.objects: it never runs and never takes a
        // raycast hit, and only its Instantiate clones join the scene.
        GameObject target = new GameObject("Target", true);
        target.AddComponent<Renderer>().sharedMaterial = new Material();
        target.AddComponent<SphereCollider>().radius = 0.15f;
        target.AddComponent<AudioSource>();
        GameObject indicator = new GameObject("Indicator", true);
        indicator.AddComponent<Renderer>().sharedMaterial = new Material();

        GameObject game = new GameObject("GameController");
        AudioSource song = game.AddComponent<AudioSource>();
        // AddComponent runs Awake and OnEnable at once, before the fields below are set; those
        // fields are in place by Start, which runs in the next frame.
        controller = game.AddComponent<GameController>();
        controller.audioSource = song;
        controller.rows = 4;
        controller.columns = 6;
        controller.radius = 2f;
        controller.horizontalAngle = 120f;
        controller.verticalAngle = 60f;
        controller.preProcessSamples = true;
        controller.spawnDelay = 2f;
        controller.startDelay = 3f;
        controller.constantRate = 3f;
        controller.speedMultiplier = 20f;
        controller.thresholdMultiplier = 1.5f;
        controller.targetSecondRange = 1f;
        controller.targetsPerRange = 3;
        controller.minTimeBetweenTargets = 0.25f;
        controller.restartDelay = 3f;
        controller.scoreAmounts = new List<float> { 100f, 150f, 50f };
        controller.scoreObjects = new List<GameObject> { scoreObject("OnBeat"), scoreObject("Perfect"), scoreObject("Late") };
        controller.targetObject = target;
        controller.targetIndicator = indicator;
        controller.leftGridMaterial = leftGrid;
        controller.rightGridMaterial = rightGrid;
        // A separate Material with the same colour, alpha 0 included, so changing a ball material
        // leaves the grid material alone.
        controller.leftBallMaterial = new Material { color = leftGrid.color };
        controller.rightBallMaterial = new Material { color = rightGrid.color };
        controller.leftBallColor = new Color(0.2f, 0.4f, 1f);
        controller.rightBallColor = new Color(1f, 0.3f, 0.2f);
        controller.targetAValue = 0.6f;
        controller.displayText = new GameObject("Score").AddComponent<TextMeshProUGUI>();

        GameObject canvas = new GameObject("Menu");
        controller.mainMenu = canvas.AddComponent<Canvas>();
        menu = canvas.AddComponent<OpeningMenu>();
        controller.om = menu;
        menu.controller = controller;
        menu.importer = new GameObject("Importer").AddComponent<AudioImporter>();
        menu.selectButton = new GameObject("Select").AddComponent<Button>();
        menu.analyzeButton = new GameObject("Analyze").AddComponent<Button>();
        menu.playButton = new GameObject("Play").AddComponent<Button>();
        menu.songTitle = new GameObject("SongTitle").AddComponent<TextMeshProUGUI>();
        canvas.AddComponent<SongDragAndDrop>().menu = menu;
        fileExplorer = canvas.AddComponent<FileExplorer>();
        fileExplorer.title = new GameObject("BrowseTitle").AddComponent<TextMeshProUGUI>();

        // Built after the controller is configured so each shooter gets it; handNumber is an int
        // copied from the controller's field now, so a later change to leftIdicator does not reach
        // the shooter.
        leftHand = hand("LeftHand", SteamVR_Input_Sources.LeftHand, controller.leftIdicator, -0.2f);
        rightHand = hand("RightHand", SteamVR_Input_Sources.RightHand, controller.rightIndicator, 0.2f);
    }

    // Aims the hand at the target, or straight ahead where there is none, and pulls its trigger.
    public void fire(RaycastVRShooter hand, TargetMove target)
    {
        // gunEnd is the hand's own transform, so this turns the whole hand. A destroyed target
        // equals null through Object's operator and gives identity, whose forward is world +z. For
        // example, a hand at (-0.2, 0, 0) and a target at (-0.2, 0, 2) give direction (0, 0, 2),
        // also straight ahead.
        hand.gunEnd.rotation = target == null ? Quaternion.identity : Quaternion.LookRotation(target.transform.position - hand.gunEnd.position);
        // Pull marks the trigger for Time.frameCount + 1, so GetStateDown is true only during the
        // next RunFrame.
        fireAction.Pull(hand.GetComponent<SteamVR_Behaviour_Pose>().inputSource);
    }

    GameObject scoreObject(string name)
    {
        // Also a prefab: adding ScoreObject to it skips Awake and OnEnable.
        GameObject prefab = new GameObject(name, true);
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<ScoreObject>().lifeSpan = 1f;
        return prefab;
    }

    RaycastVRShooter hand(string name, SteamVR_Input_Sources source, int handNumber, float x)
    {
        GameObject hand = new GameObject(name);
        // The hands sit 0.2 to either side of the origin.
        hand.transform.position = new Vector3(x, 0f, 0f);
        hand.AddComponent<SteamVR_Behaviour_Pose>().inputSource = source;
        hand.AddComponent<LineRenderer>();
        hand.AddComponent<AudioSource>();
        RaycastVRShooter shooter = hand.AddComponent<RaycastVRShooter>();
        shooter.handNumber = handNumber;
        shooter.m_FireAction = fireAction;
        shooter.vibration = new SteamVR_Action_Vibration();
        shooter.sources = source;
        shooter.controller = controller;
        shooter.gunEnd = hand.transform;
        // Both the laser and the particles' object are prefabs, outside the scene like the target.
        shooter.laserPrefab = new GameObject("Laser", true);
        shooter.particles = new GameObject("HitParticles", true).AddComponent<ParticleSystem>();
        shooter.beamDurationFloat = 0.1f;
        return shooter;
    }
}
