/*
 * Holds a Vector3's components as plain serializable fields, converting implicitly both ways so
 * either type can stand where the other is expected.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerializableVector3
{
    public float x;
    public float y;
    public float z;

    public static implicit operator SerializableVector3(Vector3 vector)
    {
        return new SerializableVector3 { x = vector.x, y = vector.y, z = vector.z };
    }

    public static implicit operator Vector3(SerializableVector3 vector)
    {
        return new Vector3(vector.x, vector.y, vector.z);
    }
}
