/*
 * Blits each rendered frame through a material and animates its _Distortion float. FadeIn ramps it
 * from 0 to 1, FadeOut from 1 to 0, each over about one second, and Reset sets it to 0.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class PostProcessTransmissionError : MonoBehaviour
{
	public Material PostProcessMat;
	IEnumerator coroutine;

	void Awake ()
	{
		// With no material set, the component disables itself, so it never blits with a null
		// material.
		if (PostProcessMat == null)
		{
			enabled = false;
			return;
		}
		PostProcessMat.mainTexture = PostProcessMat.mainTexture;
	}

	void OnRenderImage (RenderTexture src,RenderTexture dest)
	{
		Graphics.Blit(src,dest,PostProcessMat);
	}

	void Start()
	{
		Reset();
	}

	public void FadeIn()
	{
		coroutine = Fade(0f, 1f);
		StartCoroutine(coroutine);
	}

	public void FadeOut()
	{
		coroutine = Fade(1f, 0f);
		StartCoroutine(coroutine);
	}

	public void Reset()
	{
		PostProcessMat.SetFloat("_Distortion", 0f);
	}

	IEnumerator Fade(float inF, float outF)
	{
		float timer = 0f;

		// The timer advances after each write, so the last value set stays just short of outF.
		while(timer < 1f)
		{
			float flicker = Mathf.Lerp(inF, outF, timer);
			PostProcessMat.SetFloat("_Distortion", flicker);

			timer += Time.deltaTime;
			yield return null;
		}
	}
}
