/*
 * Abstract ScriptableObject base for transition conditions; the controller is passed into every
 * call, so one asset can serve many enemies.
 */
using UnityEngine;

namespace Desynched.AI
{
    public abstract class Decision : ScriptableObject
    {
        public abstract bool Decide(StateController controller, float deltaTime);

        public abstract void OnStateEnter(StateController controller);

        public abstract void OnStateExit(StateController controller);
    }
}
