/*
 * Moves a target toward its end point and grades the timing window for hits. Over the last
 * beatBounds fraction of its travel time it is marked onBeat with accuracyCheck 0, or 1 in the
 * inner half of that window. Along the way it tints itself toward its hand's colour and raises the
 * alpha of the controller's indicator at the end point. When travel time ends it resets that
 * indicator, advances the controller's indices and starts deathDelay, which drops accuracy to 2
 * before destroying the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TargetMove : MonoBehaviour
{

    Vector3 startPostion;
    public Transform endPos;
    Transform startPos;
    private AudioSource soundEffect;
    public AnimationCurve movementCurve;
    public float zCord;
    public int audioSampleIndex;
    public float travelTime = 1f;
    public float speed = 1f;
    public float curDistance;
    public float initialDistance;
    public int handNumber;
    public int pointIndex;
    public ParticleSystem shotEffect;
    private float clipLength;
    private int numTotalSamples;
    public bool testBool;
    private float totalDistance;
    private float startTime;
    private int sampleIndex;
    public bool onBeat;
    public GameController controller;
    private AudioSource audioSource;
    private int accuracyCheck;
    private Vector3 destination;
    // Start is called before the first frame update
    void Start()
    {
        startTime = Time.time;
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetDestination(Vector3 destination)
    {
        this.destination = destination;
    }

    public Vector3 GetDestination()
    {
        return this.destination;
    }

    public int getAccuracy()
    {
        return this.accuracyCheck;
    }

    public void destroyTarget()
    {
        Destroy(gameObject);
    }

    IEnumerator destroyCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        Destroy(gameObject);
    }

    public void startMovingTarget(float duration, Vector3 endPoint)
    {
        StartCoroutine(MoveIntense(duration, endPoint));
    }

    public void startPreSoundMovement(float duration, float fasterDuration, Vector3 endPoint)
    {
        StartCoroutine(preSoundMovement(duration, fasterDuration, endPoint));
    }

    /// <summary>
    /// Moves at the controller's constant rate for duration seconds, then hands over to MoveIntense
    /// with the faster duration, so the beat-window timer starts only after this phase.
    /// </summary>
    IEnumerator preSoundMovement(float duration, float faster, Vector3 endPoint)
    {
        float timer = 0f;
        float rate = 1 / duration;
        while (timer < 1f)
        {
            timer += Time.deltaTime * rate;
            transform.position = Vector3.MoveTowards(transform.position, endPoint, controller.constantRate * Time.deltaTime);
            yield return null;
        }
        StartCoroutine(MoveIntense(faster, endPoint));
    }

    public void SetAccuracyAmount(int amt)
    {
        this.accuracyCheck = amt;
    }
    IEnumerator MoveIntense(float duration, Vector3 endPoint)
    {
        
        float timer = 0f;
        // Progress is measured by time while position moves at the controller's speed, so reaching
        // endPoint and ending the timer are independent.
        float rate = 1f / duration;

        while (timer < 1f)
        {
            // Unity's equality reports a destroyed component as null, which ends the loop.
            if(this == null)
            {
                break;
            }
            timer += Time.deltaTime * rate;
            
            // With beatBounds 0.2 and duration 1, onBeat turns on after 0.8 seconds and accuracy
            // becomes 1 after 0.9 seconds.
            if(timer > 1f - controller.beatBounds)
            {
                gameObject.GetComponent<TargetMove>().onBeat = true;
                this.accuracyCheck = 0;
                if(timer > 1f - (controller.beatBounds / 2))
                {
                    this.accuracyCheck = 1;
                }
            }
            transform.position = Vector3.MoveTowards(transform.position, endPoint, controller.getIntensitySpeed() * Time.deltaTime);
            curDistance = Vector3.Distance(transform.position, endPoint);
            // curVal falls from 1 at the start distance toward 0 at the end point. Halfway it is
            // 0.5, giving a half-blended colour and half of targetAValue as indicator alpha.
            float curVal = curDistance / initialDistance;
            Color lerpedBall;
            if (this.gameObject.GetComponent<TargetMove>().handNumber == controller.leftIdicator)
            {
                lerpedBall = Color.Lerp(controller.initialBallColor, controller.leftBallColor, 1 - curVal);
            }
            else
            {
                lerpedBall = Color.Lerp(controller.initialBallColor, controller.rightBallColor, 1 - curVal);
            }
            gameObject.GetComponent<Renderer>().material.color = lerpedBall;
            Color newAlpha = controller.objectMap[endPoint].GetComponent<Renderer>().material.color;
            newAlpha.a = Mathf.Lerp(0, controller.targetAValue, 1 - curVal);

            controller.objectMap[endPoint].GetComponent<Renderer>().material.color = newAlpha;
            yield return null;
        }
        controller.resetIndicator(this.destination);
        controller.currentPostionIndex++;
        controller.markIndex++;
        if(this.gameObject != null)
        {
            StartCoroutine(deathDelay(controller.beatBounds));
        }
    }

    public void SpawnScoreObject(Vector3 spawnPos)
    {
        // scoreObjects is indexed by accuracyCheck, so it needs entries for grades 0, 1 and 2.
        Instantiate(controller.scoreObjects[this.accuracyCheck], spawnPos, controller.scoreObjects[this.accuracyCheck].transform.rotation);
        controller.UpdateScore(this.accuracyCheck);
    }

    IEnumerator deathDelay(float duration)
    {
        float timer = 0f;
        // The delay lasts 2.25 times duration. With beatBounds 0.2 that is 0.45 seconds, and after
        // 65 percent of it, about 0.29 seconds, grades 0 and 1 drop to 2.
        float rate = 1 / (duration * 2.25f);
        while(timer < 1f)
        {
            timer += Time.deltaTime * rate;
            if(timer >= .65f)
            {
                if(this.accuracyCheck < 2)
                {
                    this.accuracyCheck = 2;
                }
            }
            yield return null;
        }
        Destroy(gameObject);
    }

    public IEnumerator moveInTime(Vector3 a, Vector3 b, float time)
    {
        float i = 0f;
        // speed scales the rate, so speed 2 finishes the move in half of time.
        float rate = (1 / time) * speed;

        while (i < 1.0f)
        {
            //time passed since the last frame divided by total time
            i += Time.deltaTime * rate;
            transform.position = Mathfx.Coserp(a, b, i);

            //waits until the next frame 
            yield return null;
        }

        // audioSource comes from Start; the sound plays on arrival and the object is destroyed 0.1
        // seconds later.
        audioSource.Play();

        //gets rid of the object
        Destroy(gameObject, 0.1f);

    }
}
