/*
 * An extension that works out how two tagged objects relate. It returns None for a null or
 * Untagged object. Otherwise it evaluates A toward B and, only if that yields None, B toward A, so
 * every rule applies in both orders. For example, Enemy and Player give None first, then Player
 * toward Enemy gives Hostile. Friendly and Enemy give Neutral either way.
 */
using UnityEngine;

namespace Desynched.Units
{
    public static class UnitsHelper
    {
        public static UnitReaction GetUnitReaction(this GameObject unitA, GameObject unitB)
        {
            if (unitA == null || unitB == null || unitA.CompareTag("Untagged") || unitB.CompareTag("Untagged")) return UnitReaction.None;

            var reaction = EvaluateUnitReaction(unitA, unitB);

            if (reaction != UnitReaction.None) return reaction;

            return EvaluateUnitReaction(unitB, unitA);
        }

        static UnitReaction EvaluateUnitReaction(GameObject unitA, GameObject unitB)
        {
            if (unitA.CompareTag(unitB.tag)) return UnitReaction.Friendly;

            if (unitA.CompareTag("Player") && unitB.CompareTag("Enemy")) return UnitReaction.Hostile;

            if (unitA.CompareTag("Player") && unitB.CompareTag("Friendly")) return UnitReaction.Friendly;

            if (unitA.CompareTag("Friendly") && unitB.CompareTag("Enemy")) return UnitReaction.Neutral;

            return UnitReaction.None;
        }
    }
}
