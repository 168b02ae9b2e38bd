/*
 * Turns a VR controller into a laser gun. Pressing the fire action casts a ray from gunEnd up to
 * range and shows a stretched laser object for beamDurationFloat seconds. When the ray strikes an
 * onBeat TargetMove assigned to this hand, the target is scored and destroyed. Scoring spawns a
 * particle burst and a score object, resets the controller indicator at the target's destination,
 * and increments the controller's markIndex and amountHit. Any struck Rigidbody is pushed whether
 * or not it is a target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

public class RaycastVRShooter : MonoBehaviour
{
    SteamVR_Behaviour_Pose m_Pose;  // We will need this for our controller position

    public float hitForce = 100f;
    public Transform gunEnd;

    public int gunDamage = 1;
    public float range = 100f;

    private WaitForSeconds shotDuration = new WaitForSeconds(0.3f);
    private WaitForSeconds beamDuration = new WaitForSeconds(0.2f);

    private LineRenderer laserLine;
    private AudioSource gunAudio;
    public GameObject laserPrefab;
    public GameObject pointerPrefab;
    private GameObject laser;
    private GameObject pointer;
    private Transform pointerTransform;
    private Transform laserTransform;
    private Vector3 hitPoint;

    public float beamDurationFloat;

    [Header("Input")]
    public SteamVR_Action_Boolean m_FireAction;
    public SteamVR_Input_Sources sources;
    public SteamVR_Action_Vibration vibration;
    public int handNumber;
    public GameController controller;
    public GameObject beamObjectPrefab;
    public ParticleSystem particles;

    // Start is called before the first frame update
    void Start()
    {
        m_Pose = GetComponentInParent<SteamVR_Behaviour_Pose>();
        laserLine = GetComponent<LineRenderer>();
        gunAudio = GetComponent<AudioSource>();
        // One laser instance is created per gun and reused for every shot; it is shown only while
        // Beam runs.
        laser = Instantiate(laserPrefab);
        laserTransform = laser.transform;
        laser.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // GetStateDown is true only on the frame the action is pressed, so holding the trigger
        // fires once.
        if (m_FireAction.GetStateDown(m_Pose.inputSource))
        {
            shoot();
        }
    }

    private void shoot()
    {
        RaycastHit hit;

        if (Physics.Raycast(gunEnd.transform.position, gunEnd.transform.forward, out hit, range))
        {
            StartCoroutine(Beam(beamDurationFloat));
            Debug.Log(hit.transform.name);
            hitPoint = hit.point;
            TargetMove targetMove = hit.collider.GetComponent<TargetMove>();
            if (targetMove != null && targetMove.onBeat == true)
            {
                // A hit on a target that belongs to the other hand, or is not yet onBeat, still
                // draws the beam and pushes physics but scores nothing.
                if (targetMove.handNumber == handNumber)
                {
                    // Pulses for 0.4 seconds at frequency 190 and amplitude 90 on the sources
                    // field rather than on the pose's input source.
                    vibration.Execute(0, 0.4f, 190f, 90f, sources);
                    ParticleSystem ps = Instantiate(particles, hit.point, Quaternion.FromToRotation(Vector3.up,
        hit.normal));
                    ps.Play();
                    // Position, destination and score are read before destroyTarget, so they come
                    // from the target while it is still in play.
                    Vector3 startPosition = targetMove.transform.position;
                    Vector3 destinationPosition = targetMove.GetDestination();
                    targetMove.SpawnScoreObject(startPosition);
                    controller.resetIndicator(destinationPosition);
                    Debug.Log("Target destination: " + destinationPosition);
                    targetMove.destroyTarget();
                    controller.markIndex += 1;
                    controller.amountHit += 1;
                }
            }

            if (hit.rigidbody != null)
            {
                hit.rigidbody.AddForce(-hit.normal * hitForce);
            }
        }
        else
        {
            hitPoint = gunEnd.transform.position + gunEnd.transform.forward * range;
            StartCoroutine(Beam(beamDurationFloat));
        }
    }

    void resetIndicatorColor(Vector3 destination)
    {
        Color gameObjectColor = controller.objectMap[destination].GetComponent<Renderer>().material.color;
        gameObjectColor.a = 0;
        controller.objectMap[destination].GetComponent<Renderer>().material.color = gameObjectColor;
    }

    IEnumerator Beam(float time)
    {

        float i = 0f;
        // i runs from 0 to 1 over time seconds. With time 0.2 the rate is 5, and at 60 frames per
        // second the loop lasts about 12 frames. A time of 0 gives an infinite rate, so the loop
        // ends after one frame.
        float rate = 1f / time;
        gunAudio.Play();
        Vector3 hitPos;
        float hitDist;
        laser.SetActive(true);
        while (i < 1f)
        {
            i += Time.deltaTime * rate;

            RaycastHit hit;

            // The ray is cast again every frame so the laser follows the moving controller for the
            // whole beam.
            if (Physics.Raycast(gunEnd.transform.position, gunEnd.transform.forward, out hit, range))
            {
                hitPos = hit.point;
                hitDist = hit.distance;
            }
            else
            {
                hitPos = gunEnd.transform.position + gunEnd.transform.forward * range;
                hitDist = Vector3.Distance(hitPos, gunEnd.transform.position);
            }
            // The laser is placed at the midpoint, turned toward the hit point and scaled on z to
            // the hit distance, or to range on a miss.
            laserTransform.position = Vector3.Lerp(gunEnd.transform.position, hitPos, .5f);
            laserTransform.LookAt(hitPos);
            laserTransform.localScale = new Vector3(laserTransform.localScale.x, laserTransform.localScale.y, hitDist);

            yield return null;
        }
        laser.SetActive(false);
    }
}
