/*
 * Each frame, shows the linked timer's time with one decimal, skipping frames while no timer is
 * assigned.
 */
using TMPro;
using UnityEngine;

public class Puzzle_LeverTimer_TextDisplay : MonoBehaviour
{
    public Puzzle_LeverTimer levelTimer;

    public TextMeshProUGUI text;

    // Update is called once per frame
    void Update()
    {
        if(levelTimer)
        {
            text.SetText(string.Format("{0:0.0}", levelTimer.time)); 
        }
    }
}
