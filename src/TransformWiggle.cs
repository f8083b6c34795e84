/*
 * Makes the object drift around its local origin. Every few fixed steps it picks a random local
 * target within plus or minus amplitude per axis, then eases toward it with SmoothDamp, carrying
 * velocity across steps so motion stays continuous.
 */
using UnityEngine;

public class TransformWiggle : MonoBehaviour
{
    /// <summary>
    /// Starts at zero, so the object first eases toward its local origin until the first random
    /// pick.
    /// </summary>
    private Vector3 destination;
    
    [Header("Motion Parameters")]
    public float speed = 1f;
    public float amplitude = 2f;
    public int octaves = 4;
    public bool ignoreZ = true;
    
    private Vector3 velocity = Vector3.zero;
    
    private int currentTime = 0;
    
    private void FixedUpdate()
    {
        // The counter must exceed octaves before resetting: with octaves 4 the first target is
        // picked on the sixth step, then every fifth step after that.
        if (currentTime > octaves)
        {
            currentTime = 0;
            destination = generateRandomVector(amplitude);
        }

        transform.localPosition = Vector3.SmoothDamp(transform.localPosition, destination, ref velocity, speed);
        currentTime++;
    }

    private Vector3 generateRandomVector(float amp)
    {
        var randomVector = Vector3.zero;
        // With ignoreZ only x and y are filled; z stays 0, so targets lie in the local z = 0
        // plane.
        for (int i = 0; i < (ignoreZ ? 2 : 3); i++)
        {
            var randomValue = Random.Range(-amp, amp);
            randomVector[i] = randomValue;
        }
        
        return randomVector;
    }
}
