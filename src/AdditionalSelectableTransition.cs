/*
 * Component with no behaviour that holds a transition type, colour block, sprite state, target
 * graphic and image.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AdditionalSelectableTransition : MonoBehaviour {

	public Selectable.Transition m_transitionType;
	
	public ColorBlock m_colorBlock;
	public SpriteState m_spriteState;

	public Graphic m_target;

	public Image m_image;

}
