using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds no settings logic.
/// </summary>
public class SettingsMenu : MonoBehaviour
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
