using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Has no behaviour; its presence is what matters.
/// </summary>
public class UIIgnoreBlocking : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
