/*
 * Empty component that declares no fields or behaviour.
 */
using Cinemachine;
using UnityEngine;

public class TestCameraTargets : MonoBehaviour
{
}
