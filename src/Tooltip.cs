using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;


// Simple tooltip that follows the mouse. Currently only text is used
public class Tooltip : MonoBehaviourSingleton<Tooltip>
{
    [SerializeField] 
    private CanvasGroup canvasGroup;

    [SerializeField] 
    protected AutoLocalise tooltipText;

    
    /// <summary>
    /// Shared by all triggers: only one element counts as hovered at a time.
    /// </summary>
    protected static TooltipTrigger hovering;
    protected static float hoverTime;

    //Set to invisible
    public override void Awake()
    {
        base.Awake();
        Hide();
    }
    
    /// <summary>
    /// Called once per frame by the hovered trigger, with that frame's elapsed time.
    /// </summary>
    public static void Hover(TooltipTrigger trigger, float time)
    {
        //If mouse is over a different element then during the last hover, reset.
        if(trigger != hovering) 
        {
            // Hides and resets only if the old trigger still owns the hover, then starts timing
            // the new one from zero.
            Exit(hovering);
            Enter(trigger);
        }

        //Always update the hover timer
        hoverTime += time;

        //If over a tooltip for the delay period, open it (But only if it's hidden; only open it once per hover)
        if (hovering != null && hoverTime > ScriptableObjectSingleton<ViewRules>.instance.tooltips.delay && MonoBehaviourSingleton<Tooltip>.instance != null)
        {
            //Only open the tooltip once
            if(MonoBehaviourSingleton<Tooltip>.instance.canvasGroup.alpha == 0) MonoBehaviourSingleton<Tooltip>.instance.Show(trigger);
            // Re-checked every frame after the delay so the tooltip keeps flipping its pivot to
            // stay inside the canvas.
            MonoBehaviourSingleton<Tooltip>.instance.Bound();
        }
    }


    public static void Enter(TooltipTrigger trigger)
    {
        hovering = trigger;
        hoverTime = 0;
    }

    
    public static void Exit(TooltipTrigger trigger)
    {
        if(trigger == hovering)
        {
            MonoBehaviourSingleton<Tooltip>.instance.Hide();
            hoverTime = 0;
            hovering = null;
        }
    }

    public void Show(TooltipTrigger trigger)
    {
        canvasGroup.alpha = 1;

        //Override auto localise
        tooltipText.SetVariables(trigger.variables);

        //Use the trigger's tag for the tooltip text
        tooltipText.tag = trigger.tag;

        //Instant show at mouse pos
        RectTransform rectT = transform as RectTransform;
        // Pivot at top-left, so the tooltip hangs down and to the right of the mouse.
        rectT.pivot = Vector2.up;
        RectTransformBound.MoveToMouse(rectT);
    }

    public void Bound()
    {
        RectTransform rectT = MonoBehaviourSingleton<Tooltip>.instance.transform as RectTransform;
        Vector2 bounding = RectTransformBound.BoundToCanvas(rectT);

        // An overflow flips the pivot by one unit; for example, a pivot of (0,1) becomes (1,0)
        // when it overflows on both axes.
        if (bounding.y != 0) rectT.pivot += Vector2.down;
        if (bounding.x != 0) rectT.pivot += Vector2.right;
    }
    

    public void Hide()
    {
        MonoBehaviourSingleton<Tooltip>.instance.canvasGroup.alpha = 0;
    }
} 
