/*
 * On a left click, at most once per fireRate seconds, places a target 10 units in front of
 * swooshCam under the cursor. It then animates the renderer's swoosh shader properties through a
 * MaterialPropertyBlock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SwooshTest : MonoBehaviour
{
    private GameObject target;
    private MaterialPropertyBlock MPB;
    private Renderer thisRenderer;
    public Camera swooshCam;
    public float fireRate;
    /// <summary>
    /// Clicks before this time are ignored.
    /// </summary>
    private float nextFire;
    public float rampMin;
    public float rampMax;
    public float swooshSpeed;
    public float screenDivergence;
    

    

	// Use this for initialization
	void Start ()
    {
        target = new GameObject("Swoosh Target");
        thisRenderer = GetComponent<Renderer>();
        MPB = new MaterialPropertyBlock();
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (Time.time > nextFire && Input.GetMouseButtonDown(0))
        {
            nextFire = Time.time + fireRate;
            Vector3 mousePos = Input.mousePosition; // Where the click took a place
            // The depth of 10 sets how far from the camera the clicked point lands.
            target.transform.position =  swooshCam.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 10f));
            MPB.SetVector("_TargetPos", target.transform.position);
            StartCoroutine("Swoosh");
        }
	}

    IEnumerator Swoosh()
    {
        // Each swoosh gets a random screen offset, with both components in the range
        // -screenDivergence to screenDivergence.
        MPB.SetVector("_Divergence", new Vector2(Random.Range(-screenDivergence,screenDivergence), Random.Range(-screenDivergence, screenDivergence)));
        float currentRamp = 0f;
        while(currentRamp < 1)
        {
            
            MPB.SetFloat("_Ramp", Mathf.Lerp(rampMin,rampMax,currentRamp));
            thisRenderer.SetPropertyBlock(MPB);
            // The ramp reaches 1 after 1 / swooshSpeed seconds; at a speed of 2 that takes half a
            // second.
            currentRamp += Time.deltaTime * swooshSpeed;
            yield return null;
        }
    }
}
