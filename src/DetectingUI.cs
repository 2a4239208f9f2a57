using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Logs the name of every canvas graphic under the mouse on each frame the left button is held, not
/// only on the click itself.
/// </summary>
public class DetectingUI : MonoBehaviour
{

    UnityEngine.UI.GraphicRaycaster m_Raycaster;
    UnityEngine.EventSystems.PointerEventData m_PointerEventData;
    UnityEngine.EventSystems.EventSystem m_EventSystem;


    /// <summary>
    /// Both components are read from this same GameObject, so the EventSystem must sit on the
    /// canvas object for the raycast to work.
    /// </summary>
    void Start()
    {
        //Fetch the Raycaster from the GameObject (the Canvas)
        m_Raycaster = GetComponent<UnityEngine.UI.GraphicRaycaster>();
        //Fetch the Event System from the Scene
        m_EventSystem = GetComponent<UnityEngine.EventSystems.EventSystem>();

    }

    void Update()
    {



        //Check if the Left Mouse button is clicked
        if (Input.GetKey(KeyCode.Mouse0))
        {
            //Set up the new Pointer Event
            m_PointerEventData = new UnityEngine.EventSystems.PointerEventData(m_EventSystem);
            //Set the Pointer Event Position to that of the mouse position
            m_PointerEventData.position = Input.mousePosition;

            //Create a list of Raycast Results
            List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();

            //Raycast using the Graphics Raycaster and mouse click position
            m_Raycaster.Raycast(m_PointerEventData, results);

            //For every result returned, output the name of the GameObject on the Canvas hit by the Ray
            foreach (UnityEngine.EventSystems.RaycastResult result in results)
            {
                Debug.Log("Hit " + result.gameObject.name);
            }
        }
    }
}
