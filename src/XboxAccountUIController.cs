/*
 * Holds Controller and UIStateController references assigned in the Inspector.
 */
using Valrovel.View;
using UnityEngine;

public class XboxAccountUIController : MonoBehaviour
{
    public Controller controller;
    public UIStateController stateController;
}
