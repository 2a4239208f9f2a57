/*
 * Serializable data linking an AI decision to the state to enter when it is true and the state to
 * enter when it is false.
 */
using System;

namespace Desynched
{
    namespace Ai
    {
        [Serializable]
        public class Transition
        {
            public Desynched.AI.Decision decision;
            public Desynched.AI.State trueState;
            public Desynched.AI.State falseState;
            
        }

    }
}
