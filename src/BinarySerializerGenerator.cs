using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Valrovel;
using Valrovel.Control.Saving;
using Valrovel.Control;
using Valrovel.Model.ConstructionTraits;
using Valrovel.Multiplayer;
using Valrovel.Mutiplayer;
using Valrovel.Util;
using Valrovel.View.Interaction;
using Valrovel.View.MissionGameplaySimulation;
using Valrovel.View.NetMessages;
using UnityEngine;
using Valrovel.Data;
using Valrovel.View;
using Object = System.Object;
using UnityEngine.UI;
using Valrovel.Model;

/// <summary>
/// Editor-side configuration: the list of types to generate serializer code for.
/// </summary>
public class BinarySerializerGenerator : MonoBehaviour
{
    public List<string> serializableTypes;
    /// <summary>
    /// A text template that each generated class is built from.
    /// </summary>
    public TextAsset classTemplate;
}
