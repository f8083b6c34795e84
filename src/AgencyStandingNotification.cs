/*
 * Empty MonoBehaviour: Start and Update have no bodies, so attaching it does nothing.
 */
using static Valrovel.Player;
using Valrovel.View;
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class AgencyStandingNotification : MonoBehaviour
{
   
    private void Start()
    {
        
    }

    private void Update()
    {
       
    }
}
