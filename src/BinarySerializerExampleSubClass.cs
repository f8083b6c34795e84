/*
 * Pairs an int with a Vector3 as a small data holder.
 */
using UnityEngine;

public class BinarySerializerExampleSubClass
{
    public int index;
    public Vector3 vec;
}
