// Stand-in for Task, the Unity community script that runs an IEnumerator as a coroutine without a
// MonoBehaviour of its own; Running is true until it ends.
using System.Collections;
using UnityEngine;

public class Task
{
    public bool Running { get; private set; }

    public Task(IEnumerator routine, bool autoStart = true)
    {
        if (autoStart)
        {
            Running = true;
            new Coroutine(null, Run(routine));
        }
    }

    IEnumerator Run(IEnumerator routine)
    {
        while (routine.MoveNext())
        {
            yield return routine.Current;
        }
        Running = false;
    }
}
