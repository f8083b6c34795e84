/*
 * Pairs a Button with its AutoLocalise label. Reset, which Unity calls when the component is added
 * or reset, finds both in this object's hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoLocaliseButton : MonoBehaviour
{
	// Variables
	[SerializeField]
	protected Button button = null;

	[SerializeField]
	protected AutoLocalise autoLocalise = null;

	// Properties
	public Button Button { get { return button; } }
	public AutoLocalise AutoLocalise { get { return autoLocalise; } }

	// Methods
	private void Reset()
	{
		button = GetComponentInChildren<Button>();
		autoLocalise = GetComponentInChildren<AutoLocalise>();
	}
}
