/*
 * Data-driven state for the enemy state machine. Each tick the controller calls UpdateState, which
 * runs every action and then evaluates every transition. Each transition's decision chooses its
 * trueState or falseState, and the controller treats remainState as staying put. Entry and exit
 * hooks go to both the actions and the decisions.
 */
using Desynched.Ai;
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/State")]
    public class State : ScriptableObject
    {
        public Action[] actions;
        public Transition[] transitions;
        public Color sceneGizmoColor = Color.grey;

        public void UpdateState(StateController controller, float deltaTime)
        {
            // Actions run before transitions, so the decisions see the effects of this tick's
            // actions.
            DoActions(controller, deltaTime);
            CheckTransitions(controller, deltaTime);
        }

        public void OnStateEnter(StateController controller)
        {
            for (int i = 0; i < actions.Length; i++)
                actions[i].OnStateEnter(controller);

            // Decisions get the hooks too, so they can prepare or clear per-controller data.
            for (int i = 0; i < transitions.Length; i++)
                transitions[i].decision.OnStateEnter(controller);
        }

        public void OnStateExit(StateController controller)
        {
            for (int i = 0; i < actions.Length; i++)
                actions[i].OnStateExit(controller);

            for (int i = 0; i < transitions.Length; i++)
                transitions[i].decision.OnStateExit(controller);
        }


        private void DoActions(StateController controller, float deltaTime)
        {
            for (int i = 0; i < actions.Length; i++)
                actions[i].Act(controller, deltaTime);
        }

        private void CheckTransitions(StateController controller, float deltaTime)
        {
            // Every transition calls TransitionToState, and the loop keeps going over this state's
            // array even after a switch, so a later transition can change state again in the same
            // tick.
            for (int i = 0; i < transitions.Length; i++)
            {
                bool decisionSucceeded = transitions[i].decision.Decide(controller, deltaTime);
                if (decisionSucceeded)
                {
                    controller.TransitionToState(transitions[i].trueState);
                }
                else
                {
                    controller.TransitionToState(transitions[i].falseState);
                }
            }
        }
    }
}
