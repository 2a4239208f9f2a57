/*
 * Death action whose hooks all have empty bodies; Act calls Death, which does nothing, so a state
 * using this action gets no effect from it.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Actions/DefaultDeath")]
    public class DefaultDeathAction : Action
    {

        public override void Act(StateController controller, float deltaTime)
        {
            Death(controller);
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        public void Death(StateController controller) { }


    }
}
