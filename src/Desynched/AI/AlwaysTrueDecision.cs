/*
 * Decision that returns true on every call and does nothing on entry or exit, so its transition
 * always takes the trueState branch.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Decisions/AlwaysTrue")]
    public class AlwaysTrueDecision : Decision
    {
        public override bool Decide(StateController controller, float deltaTime)
        {
            return true;
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }
    }
}
