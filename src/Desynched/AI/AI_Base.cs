/*
 * Keeps a list of the objects that the unit-reaction check calls hostile while they overlap this
 * object's trigger, alongside the enemy's stats, its health component and an exploded flag.
 * OnTriggerEnter2D appends to the list and OnTriggerExit2D removes from it, so the list matches
 * what is in range only while each enter is paired with an exit.
 */
using Desynched.Projectiles;
using Desynched.Health;
using Desynched.Units;
using System.Collections.Generic;
using UnityEngine;
using Desynched.Player;

namespace Desynched.AI
{
    public class AI_Base : MonoBehaviour
    {
        public EnemyStats enemyStats;


        //Detection
        public CircleCollider2D rangeCollider;
        public List<GameObject> playersInRange;

        public EntityHealth dcHealth;

        public bool exploded = false;

        private void Start()
        {
            // EnemyHealth is assigned to an EntityHealth field, so it must derive from
            // EntityHealth; the field is null if the component is absent.
            dcHealth = GetComponent<EnemyHealth>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Colliders that are not hostile are skipped. Both branches below append, and nothing
            // checks for duplicates, so an object that enters twice without exiting is listed
            // twice.
            if (UnitsHelper.GetUnitReaction(other.gameObject, this.gameObject) == UnitReaction.Hostile)
            {
                if (playersInRange.Count == 0)
                {
                    playersInRange.Add(other.gameObject);
                    return;
                }
                else if (playersInRange.Count != 0)
                {
                    playersInRange.Add(other.gameObject);
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (UnitsHelper.GetUnitReaction(other.gameObject, this.gameObject) == UnitReaction.Hostile)
            {
                // List.Remove drops only the first match, so one exit undoes one enter.
                if (playersInRange.Contains(other.gameObject) && (playersInRange.Count != 0))
                {
                    playersInRange.Remove(other.gameObject);
                }
                else if (playersInRange.Count == 0)
                {
                    playersInRange.Remove(other.gameObject);
                }
            }
        }

        void OnDrawGizmos()
        {
            // The sphere's radius is the aggro range from enemyStats, so enemyStats must be
            // assigned when gizmos are drawn.
            Gizmos.DrawWireSphere(this.transform.position, this.enemyStats.aggroRange);
        }

    }
}
