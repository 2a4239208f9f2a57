/*
 * Marks an object for the server's time-physics simulation and carries the data that simulation
 * needs: references to the body, collider and time object, a simulation circle, and recorded
 * per-tick states. On the server, Awake resolves missing references and Start registers static
 * objects. Dynamic objects register when Register is called with their reference data, and
 * OnDestroy unregisters only what was registered. TimePhysicsObjectReferenceData stores recorded
 * states by tick, together with the range of ticks stored.
 */
using System;
using System.Collections.Generic;
using Desynched.ExtensionMethods;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Desynched.Time
{
    public class TimePhysicsObject2D : MonoBehaviour
    {
        [ReadOnly] public bool IsTilemap;
        public TimePhysicsObject2DType TimePhysicsObject2DType;
        public Rigidbody2D Rigidbody2D;
        public MonoBehaviour TimeObjectBehaviour;
        /// <summary>
        /// Unity does not serialize an interface field, so this is resolved again at runtime in
        /// GetComponents, from the GameObject or from TimeObjectBehaviour.
        /// </summary>
        public ITimeObject ITimeObject;
        public Collider2D Collider2D;

        /// <summary>
        /// Radius and Offset define the circle used for dynamic distance checks and for statics
        /// without a collider; the gizmo draws the same circle.
        /// </summary>
        [Header("SimulationCollider")]
        public float Radius;
        public Vector2 Offset;

        public TimePhysicsObjectReferenceData TPORefData;
        
        /// <summary>
        /// Guards OnDestroy, so objects that never registered do not reach the removal path and its
        /// error logs.
        /// </summary>
        private bool registered = false;

        #region Initialization
        [ServerCallback]
        private void Awake()
        {
            // Without an active server, no references are resolved and nothing registers.
            if (!NetworkServer.active)
                return;
            
            GetComponents();
        }
        
        [ServerCallback]
        private void Start()
        {
            if (!NetworkServer.active)
                return;
            
            // Only statics register here; dynamic objects wait for Register.
            if (TimePhysicsObject2DType == TimePhysicsObject2DType.Static)
            {
                RegisterAsStatic();
            }
        }

        //called by ITimeObject if type == Dynamic
        [ServerCallback]
        public void Register(TimePhysicsObjectReferenceData tpoRefData)
        {
            if (!NetworkServer.active)
                return;

            if (TimePhysicsObject2DType == TimePhysicsObject2DType.Static)
            {
                throw new Exception(
                    "Static TimePhysicsObject2Ds should never register themselves. Did you intent on it being dynamic?");
            }
                
            // The reference data is assigned before registering, because the simulation reads its
            // recorded ticks.
            TPORefData = tpoRefData;
            TimePhysics.RegisterTimePhysicsObject(this);
            registered = true;
        }

        private void RegisterAsStatic()
        {
            // This is only logged. The object still registers, and TimePhysics then gives its copy
            // a circle of radius 0.
            if (!IsTilemap && Radius == 0 && Collider2D == null)
            {
                Debug.LogError($"{name} is static and has no tilemap, no collider and simulationCollider has a radius of 0.");
            }

            TimePhysics.RegisterTimePhysicsObject(this);
            registered = true;
        }
        #endregion
        
        #region Editor
        private void OnValidate()
        {
            GetComponents();
        }

        /// <summary>
        /// Each reference is filled only when empty, so values assigned in the inspector are kept.
        /// </summary>
        private void GetComponents()
        {
            if (Rigidbody2D == null)
            {
                Rigidbody2D = GetComponent<Rigidbody2D>();
            }

            if (Collider2D == null)
            {
                Collider2D = GetComponent<Collider2D>();
            }

            if (ITimeObject == null)
            {
                ITimeObject = GetComponent<ITimeObject>();
            }

            if (ITimeObject != null && TimeObjectBehaviour == null)
            {
                TimeObjectBehaviour = ITimeObject as MonoBehaviour;
            }

            // A behaviour assigned by hand must implement ITimeObject, otherwise this throws.
            if (ITimeObject == null && TimeObjectBehaviour)
            {
                if (TimeObjectBehaviour is ITimeObject itime)
                {
                    ITimeObject = itime;
                }
                else
                {
                    throw new Exception($"{TimeObjectBehaviour} does not implement ITimeObject interface!");
                }
            }

            // Recomputed on every call, so IsTilemap always follows whether a Tilemap component is
            // present.
            IsTilemap = GetComponent<Tilemap>() != null;
        }
        
        private void OnDestroy()
        {
            if (registered)
            {
                TimePhysics.RemoveTimePhysicsObject(this);
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position + (Vector3)Offset, Radius);
        }
        #endregion
    }

    public class TimePhysicsObjectReferenceData
    {
        /// <summary>
        /// Tests the stored range from firstStoredTick to lastSimulatedTick against the request. It
        /// is true if the range contains fromTick, contains toTick, or lies inside the requested
        /// range. Example: stored 95–105 against a request of 101–110 passes the first test. With
        /// nothing stored, the bounds are int.MaxValue and int.MinValue, so the third test passes;
        /// the per-tick HasSimulatedTick check then finds nothing.
        /// </summary>
        public bool HasSimulatedTickInRange(int fromTick, int toTick)
        {
            if (firstStoredTick <= fromTick && lastSimulatedTick >= fromTick)
            {
                return true;
            }

            if (lastSimulatedTick >= toTick && firstStoredTick <= toTick)
            {
                return true;
            }

            if (firstStoredTick >= fromTick && lastSimulatedTick <= toTick)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Only widens the range; the first call sets both bounds, since they start at the extreme
        /// values.
        /// </summary>
        public void UpdateTickRange(int tick)
        {
            if (firstStoredTick > tick)
            {
                firstStoredTick = tick;
            }

            if (lastSimulatedTick < tick)
            {
                lastSimulatedTick = tick;
            }
        }

        public bool HasSimulatedTick(int tick)
        {
            // Requires both the bound and an actual entry, so gaps inside the range read as
            // missing.
            return tick <= lastSimulatedTick && pTimeStatesDict.ContainsKey(tick);
        }

        public Dictionary<int, PhysicsTimeState> pTimeStatesDict = new();
        public int firstStoredTick = int.MaxValue;
        public int lastSimulatedTick = int.MinValue;
    }
}
