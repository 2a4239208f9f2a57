/*
 * Server-side driver of one enemy's state machine. On server start it creates and network-spawns
 * the enemy pawn and an optional weapon. Each FixedUpdate it then picks the nearest live, unfrozen
 * player and ticks currentState with the synchronised delta time. States call back into
 * TransitionToState, which runs exit and entry hooks around the switch, while decisions and
 * actions read the public fields here.
 */
using System;
using System.Collections.Generic;
using Desynched.Controller;
using Desynched.Network;
using Desynched.Time;
using Desynched.Units;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using Desynched.Weapons;

namespace Desynched.AI
{
    public class StateController : PawnController
    {
        [Header("AI Description")]
        [TextArea(4, 4)]
        public string AIDescription;
        [Header("Stuff to assign")]
        public State currentState;
        public GameObject enemyPawnPrefab;
        public EnemyStats enemyStats;
        [HideInInspector] public AI_Base aiBase;

        public GameObject weaponPrefab;
        
        /// <summary>
        /// String-keyed stores of typed values; since State and Decision assets are shared and
        /// receive this controller, values kept here are per enemy.
        /// </summary>
        public Dictionary<string, bool> bb_Bools = new Dictionary<string, bool>();
        public Dictionary<string, int> bb_Ints = new Dictionary<string, int>();
        public Dictionary<string, Vector2> bb_Vector2s = new Dictionary<string, Vector2>();
        public Dictionary<string, float> bb_Floats = new Dictionary<string, float>();
        
        /// <summary>
        /// Sentinel state: passing it to TransitionToState leaves the current state in place, so
        /// transitions use it to mean stay.
        /// </summary>
        public State remainState;

        /// <summary>
        /// Recomputed every FixedUpdate; null when no player qualifies.
        /// </summary>
        [ReadOnly] public GameObject closestPlayer;

        [HideInInspector]
        public Weapon_Base weapon;
        public ShootDirectionEnum customShootDirection;
        [HideInInspector] public NavMeshAgent nAgent;
        /// <summary>
        /// The pawn's own Rigidbody2D, used by AttackRangeANDLoSDecision to spot a raycast hit on
        /// the enemy itself and cast again past it.
        /// </summary>
        [HideInInspector] public Rigidbody2D debugCharacterRB;

        public List<Vector3> patrolPointList;
        [HideInInspector]
        public int nextPatrolPoint = 0;
        public int numberOfPatrolPoints;

        private bool _aiActive = false;

        public event Action<bool> OnPawnDeath;
        
        public float moveSpeed;
        public SpriteRenderer _spriteRenderer;
        public Color rendererColor;

        public override void OnStartServer()
        {
            EnemyPawn enemyPawn = EnemyPawn.Create(this, transform.position, out nAgent, enemyPawnPrefab.name, true);
            PawnTimeObject = enemyPawn;
            Pawn = enemyPawn;
            NetworkServer.Spawn(Pawn.gameObject);

            #region initialize Weapon
            if (weaponPrefab != null)
            {
                GameObject weaponGameObject = Instantiate(weaponPrefab);
                NetworkServer.Spawn(weaponGameObject);

                Pawn.EquipWeapon(weaponGameObject.GetComponent<Weapon_Base>());

                weapon = Pawn.EquippedWeapon.GetComponent<Weapon_Base>();
            }
            #endregion
            
            debugCharacterRB = Pawn.GetComponent<Rigidbody2D>();

            moveSpeed = Pawn.MoveSpeed;

            Pawn.OnDeath += OnPawnDeathInvoke;
        }

        private void OnPawnDeathInvoke(bool died)
        {
            // Outside listeners are told of the death before the state call and the weapon
            // unequip.
            OnPawnDeath?.Invoke(died);
            
            TransitionToState(remainState);
            
            if (Pawn.EquippedWeapon != null)
            {
                Pawn.UnequipWeapon(Pawn.EquippedWeapon, false);
            }
        }

        [ServerCallback]
        protected virtual void FixedUpdate()
        {
            if (!NetworkServer.active)
                return;
            
            // Dead pawns are not ticked, so no action or decision runs after death.
            if (!Pawn.IsAlive)
                return;

            // Refreshed before the state update, so every decision this tick reads the same
            // closestPlayer.
            FindClosestPlayer();

            currentState.UpdateState(this, TimeManager.syncDeltaTime);
        }

        void OnDrawGizmos()
        {
            // Draws a radius-2 wire sphere in the state's colour, cubes at the agent's steering
            // target and destination, and a unit-length ray toward the steering target.
            if (currentState != null && Pawn != null)
            {
                Gizmos.color = currentState.sceneGizmoColor;
                Gizmos.DrawWireSphere(Pawn.transform.position, 2);

                Gizmos.color = Color.yellow;
                Gizmos.DrawCube(nAgent.steeringTarget, Vector3.one * .2f);
                Gizmos.color = Color.cyan;
                Gizmos.DrawCube(nAgent.destination, Vector3.one * .2f);
                
                Debug.DrawRay(Pawn.transform.position, (nAgent.steeringTarget - Pawn.transform.position).normalized
                    , Color.black);
            }
        }

        public void TransitionToState(State nextState)
        {
            // Exit runs on the outgoing state before the field changes and entry on the incoming
            // one after, so each hook sees its own state as current.
            if (nextState != remainState)
            {
                if (currentState)
                {
                    currentState.OnStateExit(this);
                }
            
                currentState = nextState;

                if (currentState)
                {
                    currentState.OnStateEnter(this);
                }
            }
        }
        private void FindClosestPlayer()
        {
            List<PlayerPawn> playerPawns = PlayerManager.GetPlayerPawns();
            
            // Starting at float.MaxValue lets the first eligible player always win its comparison.
            float closestDistance = float.MaxValue;
            closestPlayer = null;

            foreach (PlayerPawn player in playerPawns)
            {
                // Skip Dead and Time-frozen Players
                if (player.GetTimeMode() == TimeMode.PauseFrozen)
                {
                    continue;
                }
                if (!player.IsAlive)
                {
                    continue;
                }
                
                float distance = Vector2.Distance(player.transform.position, transform.position);
                // With <=, a later player in the list replaces an earlier one at equal distance:
                // if two players are both 5 units away, the second is selected.
                if (distance <= closestDistance)
                {
                    closestPlayer = player.gameObject;
                    closestDistance = distance;
                }
            }
        }
    }
    
}
