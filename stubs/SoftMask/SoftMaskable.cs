// Stand-in for the SoftMask plug-in (SoftMasking): the component that lets a graphic be cut by a soft mask (no masking is drawn).
using UnityEngine.EventSystems;

namespace SoftMasking
{
    public class SoftMaskable : UIBehaviour { }
}
