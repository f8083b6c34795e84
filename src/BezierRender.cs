/*
 * Draws a BezierPath with the LineRenderer on the same object by sampling evenly spaced t values,
 * either along the whole path or over a t range. The line is coloured with a gradient whose alpha
 * fades in along it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BezierPath))]
[RequireComponent(typeof(LineRenderer))]
public class BezierRender : MonoBehaviour
{
	public float Alpha { get; private set; }

	private void OnValidate()
	{
		// Re-renders in the editor whenever inspector values change.
		this.RenderPath(1f);
	}

	public void RenderPath(float widthMultiplier = 1f)
	{
		if (!this.lineRenderer)
		{
			this.lineRenderer = base.GetComponent<LineRenderer>();
		}
		if (!this.bezierPath)
		{
			this.bezierPath = base.GetComponent<BezierPath>();
		}
		this.lineRenderer.widthMultiplier = widthMultiplier;
		// The line needs one more position than it has segments. For example, a resolution of 10
		// gives 11 points at t 0, 0.1 … 1.
		this.lineRenderer.positionCount = this.lineResolution + 1;
		for (int i = 0; i <= this.lineResolution; i++)
		{
			float t = (float)i / this.lineResolution;
			this.lineRenderer.SetPosition(i, this.bezierPath.GetPoint(t));
		}
	}

	public void RenderPartial(float startT, float endT, float widthMultiplier = 1f)
	{
		if (!this.lineRenderer)
		{
			this.lineRenderer = base.GetComponent<LineRenderer>();
		}
		if (!this.bezierPath)
		{
			this.bezierPath = base.GetComponent<BezierPath>();
		}
		this.lineRenderer.widthMultiplier = widthMultiplier;
		this.lineRenderer.positionCount = this.lineResolution + 1;
		for (int i = 0; i <= this.lineResolution; i++)
		{
			// Samples run from startT to endT. Equal ends put every position on one point, which
			// is how Clear hides the line.
			float t = (float)i / this.lineResolution * (endT - startT);
			this.lineRenderer.SetPosition(i, this.bezierPath.GetPoint(startT + t));
		}
	}

	public void Clear()
	{
		this.RenderPartial(0f, 0f, 1f);
	}

	public void SetColor(Color color)
	{
		if (!this.lineRenderer)
		{
			this.lineRenderer = base.GetComponent<LineRenderer>();
		}
		Gradient gradient = new Gradient();
		// Alpha ramps from 0 at tailStartPoint to 1 at tailEndPoint, giving the line a fading
		// tail.
		gradient.SetKeys(new GradientColorKey[]
		{
			new GradientColorKey(color, 0f),
			new GradientColorKey(color, 1f)
		}, new GradientAlphaKey[]
		{
			new GradientAlphaKey(0f, this.tailStartPoint),
			new GradientAlphaKey(1f, this.tailEndPoint)
		});
		this.lineRenderer.colorGradient = gradient;
	}

	public void SetAlpha(float alpha)
	{
		this.Alpha = alpha;
		// Expects the two alpha keys that SetColor creates. Only the second key is changed, so the
		// line still fades in from 0.
		Gradient colorGradient = this.lineRenderer.colorGradient;
		GradientAlphaKey[] alphaKeys = colorGradient.alphaKeys;
		alphaKeys[0].alpha = 0f;
		alphaKeys[1].alpha = Mathf.Clamp01(alpha);
		colorGradient.alphaKeys = alphaKeys;
		this.lineRenderer.colorGradient = colorGradient;
	}

	private LineRenderer lineRenderer;

	private BezierPath bezierPath;

	[Range(10f, 1000f)]
	public int lineResolution;

	[Range(0f, 1f)]
	public float tailStartPoint;

	[Range(0f, 1f)]
	public float tailEndPoint = 1f;
}
