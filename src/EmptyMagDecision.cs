/*
 * AI decision that is true while the controller's weapon is reloading. The weapon must be a
 * Gun_Base, because the cast throws for other weapon types.
 */
using UnityEngine;
using Desynched.AI;
using Desynched.Weapons;

[CreateAssetMenu(menuName = "AI/Decisions/EmptyMagDecision")]
public class EmptyMagDecision : Decision
{
    public override bool Decide(StateController controller, float deltaTime)
    {
    
        if (((Gun_Base)controller.weapon).IsReloading)
             return true;

        return false;
    }

    public override void OnStateEnter(StateController controller)
    {
    
    }

    public override void OnStateExit(StateController controller)
    {
    
    }
}
