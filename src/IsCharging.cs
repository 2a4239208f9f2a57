/*
 * AI decision that is true once the controller's pawn, which must be an Enemy_Inmate, is no longer
 * charging.
 */
using UnityEngine;
using Desynched.AI;
using Desynched.Weapons;
using Desynched.Units.Enemies;

[CreateAssetMenu(menuName = "AI/Decisions/Melee_CollisionCheck")]
public class IsCharging : Decision
{
    public override bool Decide(StateController controller, float deltaTime)
    {
        return !((Enemy_Inmate)controller.Pawn).IsCharging;
    }

    public override void OnStateEnter(StateController controller)
    {
    
    }

    public override void OnStateExit(StateController controller)
    {
    
    }
}
