/*
 * Links one pressure plate to the shotgun puzzle. On activation it compares its plate with the
 * plate the manager expects: when they match, or when no run is in progress, it advances the
 * sequence and tints itself red; otherwise it resets the manager. Each plate writes its own
 * successor into nextPlateObject, so the chain of nextPlate fields defines the required order.
 * Deactivation restores the colour read in Awake.
 */
using Desynched.Interact;
using Desynched.Time;
using UnityEngine;

namespace Desynched.Puzzles
{
    public class Puzzle_Shotgun_Plate : MonoBehaviour
    {
        [SerializeField] 
        private PressurePlate correspondingPlate;
        [SerializeField]
        private PressurePlate nextPlate;
        [SerializeField]
        private Puzzle_Shotgun manager;

        private Color _defaultColor;
        private SpriteRenderer _renderer;

        private void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();
            _defaultColor = _renderer.color;
        }

        /// <summary>
        /// Listeners are added here and removed in OnDisable, so a disabled plate takes no part in
        /// the sequence.
        /// </summary>
        private void OnEnable()
        {
            correspondingPlate._onActivate.AddListener(Activate);
            correspondingPlate._onDeactivate.AddListener(Deactivate);
        }
        
        private void OnDisable()
        {
            correspondingPlate._onActivate.RemoveListener(Activate);
            correspondingPlate._onDeactivate.RemoveListener(Deactivate);
        }

        private void Activate(TimeMode timeMode)
        {
            // A state below zero means no run is in progress, so any plate may start one.
            if (manager.puzzleState < 0)
            {
                _renderer.color = Color.red;
                manager.nextPlateObject = nextPlate;
                manager.IncreaseState();
            }
            else
            {
                // A wrong plate only returns the state to -1 and does not start a new run; the
                // next press of any plate starts afresh.
                if (correspondingPlate != manager.nextPlateObject)
                {
                    _renderer.color = _defaultColor;
                    manager.ResetState();
                }
                else
                {
                    _renderer.color = Color.red;
                    manager.nextPlateObject = nextPlate;
                    manager.IncreaseState();
                }
            }
        }


        /// <summary>
        /// Releasing a plate only restores its colour; the puzzle state is left as it is.
        /// </summary>
        private void Deactivate(TimeMode timeMode)
        {
            GetComponent<SpriteRenderer>().color = _defaultColor;
        }
    }
}
