// Stand-in for SteamVR's input (Valve.VR), a device: no headset or controllers here. The start pulls
// a hand's trigger with SteamVR_Action_Boolean.Pull, and a vibration pulse is printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources
    {
        Any,
        LeftHand,
        RightHand
    }

    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Input_Sources inputSource;
    }

    public class SteamVR_Action_Boolean
    {
        Dictionary<SteamVR_Input_Sources, int> pullFrames = new Dictionary<SteamVR_Input_Sources, int>();

        // True in the frame in which that hand's trigger is pulled.
        public bool GetStateDown(SteamVR_Input_Sources inputSource)
        {
            return pullFrames.TryGetValue(inputSource, out int frame) && frame == Time.frameCount;
        }

        // The player pulls that hand's trigger: it is down in the next frame.
        public void Pull(SteamVR_Input_Sources inputSource)
        {
            pullFrames[inputSource] = Time.frameCount + 1;
        }
    }

    public class SteamVR_Action_Vibration
    {
        public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources inputSource)
        {
            Console.WriteLine("Vibration: " + durationSeconds + " s at " + frequency + " Hz, amplitude " + amplitude + ", " + inputSource);
        }
    }
}
