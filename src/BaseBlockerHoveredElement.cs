using UnityEngine;


/// <summary>
/// Placeholder component whose Start and Update run no logic.
/// </summary>
public class BaseBlockerHoveredElement : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
