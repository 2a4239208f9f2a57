/*
 * Switches the StateController on the same GameObject between the assigned shoot and idle states
 * by setting its currentState; the controller is fetched in Awake.
 */
using Desynched.AI;
using UnityEngine;

public class EnableAutoTurrets : MonoBehaviour
{
    private StateController controller;
    public State ShootState;
    public State IdleState;

    private void Awake()
    {
        TryGetComponent<StateController>(out controller);
    }

    public void ActivateTurret()
    {
        controller.currentState = ShootState;
    }

    public void DeactivateTurret()
    {
        controller.currentState = IdleState;
    }
}
