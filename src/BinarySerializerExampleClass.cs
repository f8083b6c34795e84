using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Sample shape covering fields, lists, null lists, arrays and nested objects.
/// </summary>
public class BinarySerializerExampleClass
{
    public int index;
    public Vector3 vec;
    public List<Vector3> vectors;
    //What about a list?
    public List<BinarySerializerExampleSubClass> subclasses;
    //Nulls must be supported

    public List<BinarySerializerExampleSubClass> nullList;

    //What about an array?
    public BinarySerializerExampleSubClass[] subclassesArray;

    //What about sub classes?
    public BinarySerializerExampleSubClass subClass;
}
