// Stand-in for Mathfx, the Unity community interpolation helpers: Coserp, which TargetMove calls.
using UnityEngine;

public static class Mathfx
{
    // Cosine interpolation: starts slowly and ends at full speed.
    public static Vector3 Coserp(Vector3 start, Vector3 end, float value)
    {
        return Vector3.Lerp(start, end, 1f - Mathf.Cos(value * Mathf.PI * 0.5f));
    }
}
