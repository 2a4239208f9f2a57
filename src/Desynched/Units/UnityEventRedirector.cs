/*
 * Fires the UnityEvent at the given index of Events; an out-of-range index throws.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Desynched.Units
{
public class UnityEventRedirector : MonoBehaviour 
{
    public UnityEvent[] Events;

    public void Invoke(int Event)
    {
        Events[Event]?.Invoke();
    }
}


}
