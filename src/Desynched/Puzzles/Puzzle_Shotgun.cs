/*
 * Counts correct plate presses in puzzleState, starting from -1, and fires the finish event on the
 * press after the last plate index is reached.
 */
using Desynched.Interact;
using Desynched.Time;
using UnityEngine;
using UnityEngine.Events;

namespace Desynched.Puzzles
{
    public class Puzzle_Shotgun : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent _onFinished;

        [SerializeField]
        private GameObject[] interactablePlates;
        public PressurePlate nextPlateObject;
        public int puzzleState = -1;

        public void ResetState()
        {
            puzzleState = -1;

            Debug.Log("reset state");

        }

        public void IncreaseState()
        {
            // Example with three plates: presses move the state -1, 0, 1, 2, and a fourth press
            // invokes _onFinished; the state stays at 2, so later presses fire it again.
            if (puzzleState < interactablePlates.Length - 1)
            {
                puzzleState++;

                Debug.Log("increased state");
            }
            else
            {
                _onFinished.Invoke();
                Debug.Log("PUZZLE FINISHED!");


            }
        }
    }
}
