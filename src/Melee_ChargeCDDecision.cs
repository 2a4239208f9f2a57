/*
 * Cooldown decision that counts down an integer on each controller's blackboard with every call.
 * It is true on every hundredth call, then resets the counter to 100.
 */
using UnityEngine;
using Desynched.AI;
using Desynched.Weapons;

[CreateAssetMenu(menuName = "AI/Decisions/Melee_ChargeCDDecision")]
public class Melee_ChargeCDDecision : Decision
{
    public override bool Decide(StateController controller, float deltaTime)
    {
        // The first call seeds 100 and drops it to 99; the hundredth call reaches 0, returns true
        // and refills the counter.
        if (!controller.bb_Ints.TryGetValue("chargeCoolDown", out var steps))
            controller.bb_Ints.Add("chargeCoolDown", 100);
        
        controller.bb_Ints["chargeCoolDown"] -= 1;

        if (controller.bb_Ints["chargeCoolDown"] <= 0)
        {
            controller.bb_Ints["chargeCoolDown"] = 100;
            return true;
        }

        return false;
    }

    public override void OnStateEnter(StateController controller)
    {
    
    }

    public override void OnStateExit(StateController controller)
    {
    
    }
}
