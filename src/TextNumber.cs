/*
 * Shows an integer through a format string, either at once or by counting one step per 0.1 s
 * toward a new value. When an Animator is present it plays a scale clip on each step. The counting
 * coroutine starts in OnEnable and follows actual. In edit mode Update copies preview into value
 * every frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TextNumber : TextSetter
{
    [Range(0, 100)]
    [SerializeField] private int preview = 0;

    [SerializeField] private string format = "{0}";
    [SerializeField] protected bool animate = false;

    private Animator animator = null;
    private int actual = 0;
    /// <summary>
    /// _current is the displayed number and actual the requested one; writing current also
    /// re-renders the text.
    /// </summary>
    private int _current = 0;

    // Properties
    private int current
    {
        get { return _current; }

        set
        {
            _current = value;
            text = string.Format(format, _current);
        }
    }

    public int value
    {
        get { return actual; }

        set
        {
            actual = value;

            if (animate)
            {
                Animate();
            }
            else
            {
                current = value;
            }

            // With animate on, this re-renders the displayed number, not the new value.
            text = string.Format(format, _current);
        }
    }

    // Methods
    protected override void Initialise()
    {
        base.Initialise();
        animator = GetComponent<Animator>();
    }

    private IEnumerator Animate()
    {
        // Example: going from 3 to 6 shows 4, 5 and 6 over about 0.3 s; when the two are equal it
        // checks again on the next frame.
        while (true)
        {
            if (current == actual)
            {
                yield return null;
            }
            else if (current < actual)
            {
                ++current;
                if (animator != null)
                {
                    animator.Play("TextScale");
                }
                yield return new WaitForSeconds(0.1f);
            }
            else if (current > actual)
            {
                --current;
                if (animator != null)
                {
                    animator.Play("TextScale");
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    // Private Methods
    void Update()
    {
        if (!Application.isPlaying)
        {
            value = preview;
        }
    }

    private void OnEnable()
    {
        StartCoroutine(Animate());
    }

    private void OnDisable()
    {
        // Snaps the display to the requested number on disable, so a partial count is not left
        // showing.
        current = actual;
    }

    public void Skip()
    {
        current = actual;
    }
}
