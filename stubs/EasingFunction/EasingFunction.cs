// Stand-in for the EasingFunction script: easing curves from start to end as value goes from 0 to 1.
using UnityEngine;

public static class EasingFunction
{
    public static float EaseInCubic(float start, float end, float value)
    {
        return start + (end - start) * value * value * value;
    }

    public static float EaseInOutSine(float start, float end, float value)
    {
        return start + (end - start) * 0.5f * (1f - Mathf.Cos(Mathf.PI * value));
    }

    public static float EaseInOutExpo(float start, float end, float value)
    {
        if (value <= 0f) return start;
        if (value >= 1f) return end;
        float k = value < 0.5f
            ? Mathf.Pow(2f, 20f * value - 10f) * 0.5f
            : (2f - Mathf.Pow(2f, -20f * value + 10f)) * 0.5f;
        return start + (end - start) * k;
    }
}
