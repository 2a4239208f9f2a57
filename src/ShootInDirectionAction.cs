/*
 * AI action that, each tick, aims the pawn in the controller's fixed cardinal direction and fires
 * once.
 */
using Desynched.AI;
using UnityEngine;

[CreateAssetMenu(menuName = "AI/Actions/ShootInDirection")]
public class ShootInDirectionAction : Action
{
    public override void Act(StateController controller, float deltaTime)
    {
        AttackInDirection(controller);
    }

    public override void OnStateEnter(StateController controller)
    {
    }

    public override void OnStateExit(StateController controller)
    {
    }

    public void AttackInDirection(StateController controller)
    {
        // The target point is 10000 units from the world origin along the direction. Any enum
        // value not listed here leaves the aim unchanged.
        switch (controller.customShootDirection)
        {
            case ShootDirectionEnum.UP:
                controller.Pawn.AimInput(Vector2.up, Vector2.up * 10000);
                break;
            case ShootDirectionEnum.RIGHT:
                controller.Pawn.AimInput(Vector2.right,Vector2.right * 10000);
                break;
            case ShootDirectionEnum.DOWN:
                controller.Pawn.AimInput(Vector2.down, Vector2.down * 10000);
                break;
            case ShootDirectionEnum.LEFT:
                controller.Pawn.AimInput(Vector2.left, Vector2.left * 10000);
                break;
        }
        
        // Pressing and then releasing in the same tick gives one trigger pull per Act call.
        controller.Pawn.PrimaryActionInput(true);
        controller.Pawn.PrimaryActionInput(false);
    }
}
