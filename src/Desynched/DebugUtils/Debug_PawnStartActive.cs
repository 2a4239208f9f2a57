/*
 * Marks the pawn on this object as network-active as soon as it wakes.
 */
using Desynched.Units;
using UnityEngine;

namespace Desynched.DebugUtils
{
    public class Debug_PawnStartActive : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Pawn>().NetworkIsActive = true;
        }
    }
}
