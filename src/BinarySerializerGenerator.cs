/*
 * A Unity component that only holds inspector-assigned data, a list of strings and a TextAsset
 * template, and defines no behavior of its own.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Valrovel;
using Valrovel.Control;
using Valrovel.Model.ConstructionTraits;
using static Valrovel.View.MissionGameplaySimulation;
using static Valrovel.View.NetMessages;
using UnityEngine;
using static Valrovel.Data;
using Valrovel.View;
using Object = System.Object;
using UnityEngine.UI;
using Valrovel.Model;

public class BinarySerializerGenerator : MonoBehaviour
{
    public List<string> serializableTypes;
    public TextAsset classTemplate;
}
