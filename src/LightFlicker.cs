/*
 * Every freq seconds, sets the light's intensity to a random value, which gives a stepped flicker.
 */
using UnityEngine;


public class LightFlicker : MonoBehaviour
{
    public Light flickerLight;
    public float minFreq;
    public float maxFreq;
    public float freq; // flash exposure (how long until a flicker)
    private float timer;
    private float intesity;


    void Update()
    {
        timer = timer + Time.deltaTime;

        if (timer > freq)
        {
            timer = 0;


            // minFreq and maxFreq serve as the intensity range here.
            intesity = UnityEngine.Random.Range(minFreq, maxFreq);
            flickerLight.intensity = intesity;
        }
    }
}
