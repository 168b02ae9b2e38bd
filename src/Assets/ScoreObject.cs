/*
 * A spawned score marker that, as soon as it exists, pushes itself along its local backward axis
 * with one impulse of force and removes itself after lifeSpan seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScoreObject : MonoBehaviour
{

    public float force = 1f;
    public float lifeSpan = 3f;
    public float multiplyAmount = 10f;
    private GameObject self;
    private Rigidbody rigidbody;
    /// <summary>
    /// Awake runs inside Instantiate, so force and lifeSpan come from the prefab; values set after
    /// spawning come too late.
    /// </summary>
    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        rigidbody.AddRelativeForce(-Vector3.forward * force, ForceMode.Impulse);
        self = gameObject;
        StartCoroutine(TrackLife(lifeSpan));
    }

    private IEnumerator fallOff(float duration)
    {
        float time = 0f;
        float rate = 1f / duration;
        while (time < 1f)
        {
            time += Time.deltaTime * rate;
            rigidbody.AddExplosionForce(force, -transform.forward, 2, 1, ForceMode.Impulse);
            yield return null;
        }
    }

    IEnumerator TrackLife(float duration)
    {
        yield return new WaitForSeconds(duration);
        Destroy(self);
    }
}
