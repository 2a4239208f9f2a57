/*
 * Runs a separate scene with its own 2D physics that mirrors registered time objects, and replays
 * a projectile through past ticks against it. RegisterTimePhysicsObject copies each object into
 * that scene: tilemaps become polygon colliders under a shared grid object, statics become copies
 * of their colliders, and dynamics become collider-less objects placed each tick from their
 * recorded states. SimulateProjectile steps the projectile tick by tick, testing dynamics with a
 * circle distance check and statics with an overlap query. Each hit is mapped back to the original
 * object through a shared lookup before the projectile's collision handler is called. All of this
 * state is static and shared by every call.
 */
using System;
using System.Collections.Generic;
using Desynched.ExtensionMethods;
using Desynched.Projectiles;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

namespace Desynched.Time
{
    public class TimePhysics : MonoBehaviour
    {
        /// <summary>
        /// Set only on the server in Awake; a second instance destroys the earlier one's GameObject
        /// and takes over as I.
        /// </summary>
        public static TimePhysics I;
        
#region Simulation Scene
        /// <summary>
        /// LocalPhysicsMode.Physics2D gives this scene its own 2D physics world, so the copied
        /// colliders never touch the objects in the loaded game scenes.
        /// </summary>
        private static UnityEngine.SceneManagement.Scene _scene;
        private static PhysicsScene2D _physicsScene;
        /// <summary>
        /// Created by the first tilemap registration and reused as the parent for every later
        /// tilemap copy.
        /// </summary>
        private static GameObject _gridGameObject;
        #region SimulationSceneObjectStructLogic
        /// <summary>
        /// Pairs a simulation-scene copy with the original object it mirrors.
        /// </summary>
        private struct SceneObject
        {
            public GameObject GameObject;
            public Transform SimulatedTransform;
            public Transform RealTransform;
            public TimePhysicsObject2D TimePhysicsObject2D;

            /// <summary>
            /// A circle taken from the object's Offset and Radius. Dynamics are tested against it
            /// by distance, since their copies carry no collider; tilemap entries leave it at
            /// default.
            /// </summary>
            public (Vector2 offset, float radius) ScuffedSimCollider;
        }
        private static Dictionary<TimePhysicsObject2D, SceneObject> _dynamicSceneObjectDict = new ();
        private static Dictionary<TimePhysicsObject2D, SceneObject> _staticSceneObjectDict = new ();
        
        /// <summary>
        /// Keyed by the simulation-scene copy, so a hit found in that scene can be traced back to
        /// its original object.
        /// </summary>
        private static Dictionary<GameObject, SceneObject> _gameObjectToSceneObjectDict = new();
        #endregion
#endregion
        
        /// <summary>
        /// Holds every registered object. Initialize walks it to rebuild copies in a new scene, and
        /// removal checks it first.
        /// </summary>
        private static HashSet<TimePhysicsObject2D> _timePhysicsObjects = new HashSet<TimePhysicsObject2D>();
        
#region Simulation member fields
        /// <summary>
        /// Rebuilt on every SimulateProjectile call with just the dynamics that have recorded ticks
        /// in the requested range.
        /// </summary>
        private static List<SceneObject> _dynamicTimeObjectsToSimulate;
        
        /// <summary>
        /// Only RealTransform is filled, so each simulated step also moves the real projectile.
        /// </summary>
        private static SceneObject _simulationObject;
        private static ITimeObject _simulationTimeObject;
        private static Projectile _simulationProjectile;
        private static float _simulationObjectRadius;

        /// <summary>
        /// Replaced by fixedDeltaTime in Initialize; the 0.02 value holds only until then.
        /// </summary>
        private static float timeStep = 0.02f;
        
        private static int _collisionMask;
        /// <summary>
        /// OverlapCircle reports at most as many colliders as this buffer holds.
        /// </summary>
        private static Collider2D[] _collisionResults = new Collider2D[1024];
        private static ContactFilter2D _contactFilter2D;

        /// <summary>
        /// The projectile's simulated position, carried from tick to tick.
        /// </summary>
        private static Vector3 cachedPosition;
        private static PhysicsTimeState cachedPhysicsTimeState;
        #endregion
        
#region Initialization
        [ServerCallback]
        private void Awake()
        {
            if (!NetworkServer.active)
                return;

            if (I != null && I != this)
            {
                Destroy(I.gameObject);
                Debug.LogWarning("Duplicate TimePhysics Manager destroyed.");
                I = this;
                return;
            }
            I = this;

            // Objects registered before Awake have created the scene already.
            if (!_scene.IsValid()) Initialize();
        }

        public static void Initialize()
        {
            timeStep = UnityEngine.Time.fixedDeltaTime;
            
            _scene = SceneManager.CreateScene("PhysicSimulationScene", new CreateSceneParameters(LocalPhysicsMode.Physics2D));
            _physicsScene = _scene.GetPhysicsScene2D();

            // The overlap query reports only colliders on these two layers; copies placed on any
            // other layer, such as Synched, are skipped.
            _collisionMask = LayerMask.GetMask("Default", "Desynched");

            // The scene is already valid at this point, so these nested registrations do not call
            // Initialize again; each object in the set gets a fresh copy in the new scene.
            foreach (var timePhysicsObject2D in _timePhysicsObjects)
            {
                RegisterTimePhysicsObject(timePhysicsObject2D);
            }
        }
#endregion
        
#region Simulation
        /// <summary>
        /// Caches the Scene State and Simulates the Projectiles Trajectory in time.
        /// </summary>
        /// <param name="tpo">The TimePhysicsObject2D of the Projectile.</param>
        /// <param name="projectile">The Projectile Object.</param>
        /// <param name="startTick">The Tick to start the Simulation.</param>
        /// <param name="endTick">The Tick to Stop the Simulation.</param>
        public static void SimulateProjectile(TimePhysicsObject2D tpo, Projectile projectile, int startTick = -1, int endTick = -1)
        {
            // Example: with desyncTick 100 and syncTick 110, the defaults replay ticks 101 through
            // 110, ten ticks in all.
            startTick = startTick == -1 ? TimeManager.desyncTick + 1 : startTick;
            endTick = endTick == -1 ? TimeManager.syncTick : endTick;

            // An empty range returns before any shared simulation field is overwritten.
            if (startTick > endTick)
            {
                return;
            }
            
            _simulationObject = new SceneObject
            {
                RealTransform = projectile.transform,
            };
            _simulationTimeObject = tpo.ITimeObject;
            // The projectile's collider must be a CircleCollider2D; any other type makes this cast
            // throw.
            _simulationObjectRadius = ((CircleCollider2D)tpo.Collider2D).radius;
            _simulationProjectile = projectile;
            cachedPosition = projectile.transform.position;

            _dynamicTimeObjectsToSimulate = new List<SceneObject>();
            
            foreach (var dynamicSceneObject in _dynamicSceneObjectDict)
            {
                //Skip self
                if (dynamicSceneObject.Key == tpo)
                    continue;
                
                //Skip objects that aren't in range.
                if(!dynamicSceneObject.Key.TPORefData.HasSimulatedTickInRange(startTick, endTick))
                    continue;
                
                //Add to objects needing simulation 
                _dynamicTimeObjectsToSimulate.Add(dynamicSceneObject.Value);
            }
            
            // The loop ends early as soon as a tick reports that the projectile's time object
            // stopped.
            for (int tick = startTick ; tick <= endTick; tick++)
            {
                if(!SimulateProjectileTick(tick))
                    break;
            }
        }

        /// <summary>
        /// Runs one step in a fixed order. It advances the projectile's time object, places every
        /// dynamic at its recorded position and tests it by distance against the projectile's
        /// position from before the move. It then moves the projectile and queries the static
        /// colliders at the new spot. It returns false when SyncUpdate does, which ends the replay.
        /// </summary>
        private static bool SimulateProjectileTick(int tick)
        {
            if(!_simulationTimeObject.SyncUpdate(tick, timeStep))
                return false;

            //Move all GameObjects in Scene based on cached states
            foreach (var sceneObject in _dynamicTimeObjectsToSimulate)
            {
                var dso = sceneObject;
                // HasSimulatedTick confirms the key exists, so the dictionary indexing below
                // cannot miss.
                if (dso.TimePhysicsObject2D.TPORefData.HasSimulatedTick(tick))
                {
                    if (dso.TimePhysicsObject2D.TPORefData.pTimeStatesDict[tick].simulated)
                    {
                        var position = dso.TimePhysicsObject2D.TPORefData.pTimeStatesDict[tick].position;
                        dso.SimulatedTransform.position = position;
                        
                        
                        // Example: a projectile radius of 0.25 and a dynamic radius of 0.5 give
                        // sumRad 0.75, squared 0.5625. A delta of (0.6, 0.4) has sqrMagnitude
                        // 0.52, so it counts as a hit. Comparing squares avoids a square root.
                        var delta = (Vector2)cachedPosition - (position + dso.ScuffedSimCollider.offset);
                        var sumRad = _simulationObjectRadius + dso.ScuffedSimCollider.radius;
                        if (delta.sqrMagnitude <= sumRad * sumRad)
                        {
                            HandleCollision(dso.GameObject);
                        }
                    }
                }
            }

            // Velocity is read after SyncUpdate for this tick; at velocity (10, 0) and a step of
            // 0.02, the projectile advances 0.2 units.
            cachedPosition += (Vector3)_simulationTimeObject.GetVelocity() * timeStep;
            _simulationObject.RealTransform.position = cachedPosition;

            // Only colliders in the simulation scene are queried, and dynamic copies have none, so
            // this finds static and tilemap copies only.
            var collisionCount = _physicsScene.OverlapCircle(cachedPosition, _simulationObjectRadius, _collisionResults, _collisionMask);
            if (collisionCount > 0)
            {
                for (int i = 0; i < collisionCount; i++)
                {
                    HandleCollision(_collisionResults[i].gameObject);
                }
            }

            return true;
        }

        /// <summary>
        /// The projectile decides from the simulation copy whether it counts, but OnCollision
        /// receives the original GameObject found through the lookup.
        /// </summary>
        private static void HandleCollision(GameObject other)
        {
            if (_simulationProjectile.CausesCollision(other))
            {
                // other must be a registered copy, because the indexer throws on an unknown key.
                _simulationProjectile.OnCollision(_gameObjectToSceneObjectDict[other].TimePhysicsObject2D.gameObject);
            }
        }
#endregion
        
#region Scene State Cache
        /// <summary>
        /// Creates the simulation scene on first use, so objects may register before any
        /// TimePhysics Awake. The tilemap test comes first, so a tilemap never takes the static or
        /// dynamic path.
        /// </summary>
        public static void RegisterTimePhysicsObject(TimePhysicsObject2D timePhysicsObject2D)
        {
            if (!_scene.IsValid())
            {
                Initialize();
            }
            
            // Added after Initialize, so a first registration is not copied a second time by
            // Initialize's loop.
            _timePhysicsObjects.Add(timePhysicsObject2D);
            
            if (timePhysicsObject2D.IsTilemap)
            {
                RegisterTimePhysicsObjectAsTileMap(timePhysicsObject2D);
            }
            else if (timePhysicsObject2D.TimePhysicsObject2DType == TimePhysicsObject2DType.Static)
            {
                RegisterTimePhysicsObjectAsStatic(timePhysicsObject2D);
            }
            else
            {
                RegisterTimePhysicsObjectAsDynamic(timePhysicsObject2D);
            }
        }
        
        /// <summary>
        /// The copy gets only a name, tag and layer, with no collider. Its position is set per tick
        /// during simulation rather than here.
        /// </summary>
        private static void RegisterTimePhysicsObjectAsDynamic(TimePhysicsObject2D timePhysicsObject2D)
        {
            var originalGO = timePhysicsObject2D.gameObject;
            var simulationGO = new GameObject(timePhysicsObject2D.name)
            {
                tag = originalGO.tag,
            };

            if (timePhysicsObject2D.ITimeObject != null)
            {
                var playerString = timePhysicsObject2D.ITimeObject.GetIsPlayer() ? "Player_" : "";
                // Example: a player time object in Desynch mode gets the layer Player_Desynched,
                // while a non-player one in Synch gets Synched.
                simulationGO.layer = (timePhysicsObject2D.ITimeObject.GetTimeMode() == TimeMode.Synch)
                    ? LayerMask.NameToLayer(playerString + "Synched")
                    : LayerMask.NameToLayer(playerString + "Desynched");
            }
            else
            {
                simulationGO.layer = LayerMask.NameToLayer("Default");
            }

            var sceneObject = new SceneObject
            {
                GameObject = simulationGO,
                TimePhysicsObject2D = timePhysicsObject2D,
                SimulatedTransform = simulationGO.transform,
                RealTransform = timePhysicsObject2D.transform,
                
                ScuffedSimCollider = (timePhysicsObject2D.Offset, timePhysicsObject2D.Radius)
            };
            
            // A new GameObject lands in the active scene; moving it is what puts the copy into the
            // simulation physics world.
            SceneManager.MoveGameObjectToScene(simulationGO, _scene);
            
            // The indexer overwrites any earlier entry for the same object instead of throwing.
            _dynamicSceneObjectDict[timePhysicsObject2D] = sceneObject;
            _gameObjectToSceneObjectDict[sceneObject.GameObject] = sceneObject;
        }
        
        /// <summary>
        /// Mirrors a static object with a copy of its collider, placed once at the original's
        /// position.
        /// </summary>
        private static void RegisterTimePhysicsObjectAsStatic(TimePhysicsObject2D timePhysicsObject2D)
        {
            var originalGO = timePhysicsObject2D.gameObject;
            var simulationGO = new GameObject(timePhysicsObject2D.name)
            {
                tag = originalGO.tag,
            };

            if (timePhysicsObject2D.ITimeObject != null)
            {
                var playerString = timePhysicsObject2D.ITimeObject.GetIsPlayer() ? "Player_" : "";
                simulationGO.layer = (timePhysicsObject2D.ITimeObject.GetTimeMode() == TimeMode.Synch)
                    ? LayerMask.NameToLayer(playerString + "Synched")
                    : LayerMask.NameToLayer(playerString + "Desynched");
            }
            else
            {
                simulationGO.layer = LayerMask.NameToLayer("Default");
            }

            var originalCollider = timePhysicsObject2D.GetComponent<Collider2D>();
            // When the original has no collider, a circle built from Radius and Offset is used
            // instead; with Radius 0 this circle has zero size.
            if (!originalCollider)
            {
                var circleCollider2D = simulationGO.AddComponent<CircleCollider2D>();
                circleCollider2D.radius = timePhysicsObject2D.Radius;
                circleCollider2D.offset = timePhysicsObject2D.Offset;
                
                originalCollider = circleCollider2D;
            }
            else
            {
                // Polygon, box, circle and capsule colliders are copied shape by shape; any other
                // collider type leaves the copy without a collider.
                if (originalCollider is PolygonCollider2D poly)
                {
                    var simulationPoly = simulationGO.AddComponent<PolygonCollider2D>();
                    var tmpList = new List<Vector2>();
                    // pathCount is set first so that every SetPath index up to pathCount - 1
                    // exists; tmpList is cleared and reused for each path.
                    simulationPoly.pathCount = poly.pathCount;
                    for (int i = 0; i < poly.pathCount; i++)
                    {
                        tmpList.Clear();
                        poly.GetPath(i, tmpList);
                        simulationPoly.SetPath(i, tmpList);    
                    }

                    originalCollider = poly;
                }
                else if (originalCollider is BoxCollider2D box)
                {
                    var simulationBox = simulationGO.AddComponent<BoxCollider2D>();
                    simulationBox.size = box.size;
                    simulationBox.offset = box.offset;
                    
                    originalCollider = box;
                }
                else if (originalCollider is CircleCollider2D circle)
                {
                    var simulationCircle = simulationGO.AddComponent<CircleCollider2D>();
                    simulationCircle.radius = circle.radius;
                    simulationCircle.offset = circle.offset;
                    
                    originalCollider = simulationCircle;
                }
                else if (originalCollider is CapsuleCollider2D capsule)
                {
                    var simulationCapsule = simulationGO.AddComponent<CapsuleCollider2D>();
                    simulationCapsule.size = capsule.size;
                    simulationCapsule.offset = capsule.offset;
                    simulationCapsule.direction = capsule.direction;
                    
                    originalCollider = simulationCapsule;
                }
            }

            var sceneObject = new SceneObject
            {
                GameObject = simulationGO,
                TimePhysicsObject2D = timePhysicsObject2D,
                SimulatedTransform = simulationGO.transform,
                RealTransform = timePhysicsObject2D.transform,

                ScuffedSimCollider = (timePhysicsObject2D.Offset, timePhysicsObject2D.Radius)
            };
            
            SceneManager.MoveGameObjectToScene(simulationGO, _scene);
            // Set after the move. Only the position is copied; rotation and scale keep their
            // defaults.
            simulationGO.transform.position = sceneObject.RealTransform.position;
            
            _staticSceneObjectDict[timePhysicsObject2D] = sceneObject;
            _gameObjectToSceneObjectDict[sceneObject.GameObject] = sceneObject;
        }

        private static void RegisterTimePhysicsObjectAsTileMap(TimePhysicsObject2D timePhysicsObject2D)
        {
            // Tilemaps must be typed Static; a dynamic one throws.
            if (timePhysicsObject2D.TimePhysicsObject2DType != TimePhysicsObject2DType.Static)
            {
                throw new Exception("Tilemap is not static? REEEEEEEE");
            }
            
            // The grid is built once, from the first tilemap's parent, which must exist and carry
            // a Grid. Later tilemaps reuse it whatever their own parent is.
            if (!_gridGameObject) //create a Grid GO if one does not exist yet
            {
                var parentGO = timePhysicsObject2D.transform.parent.gameObject;
                if (!parentGO.GetComponent<Grid>())
                {
                    throw new Exception($"Parent of {timePhysicsObject2D.gameObject} does not have a grid component!");
                }
                
                _gridGameObject = new GameObject("GRID");
                _gridGameObject.AddComponent(parentGO.GetComponent<Grid>());
                SceneManager.MoveGameObjectToScene(_gridGameObject, _scene);
            }

            var timePhysicsGO = new GameObject(timePhysicsObject2D.name);

            var polygonCollider2D = timePhysicsGO.AddComponent<PolygonCollider2D>();
            // The tilemap's shape is read from the CompositeCollider2D's paths and copied into one
            // polygon collider.
            var tilemapCollider = timePhysicsObject2D.GetComponent<CompositeCollider2D>();
            if (!tilemapCollider)
            {
                throw new Exception("No CompositeCollider2D on " + timePhysicsGO.name);
            }
            var points = new List<Vector2>();
            polygonCollider2D.pathCount = tilemapCollider.pathCount;
            for (int i = 0; i < tilemapCollider.pathCount; i++)
            {
                points.Clear();
                tilemapCollider.GetPath(i, points);
                polygonCollider2D.SetPath(i, points);    
            } 
            
            // GRID lives in the simulation scene, so parenting under it is what places this copy
            // there; it is not moved explicitly.
            timePhysicsGO.transform.SetParent(_gridGameObject.transform);
            
            // ScuffedSimCollider stays default, so tilemaps are hit only through the overlap
            // query.
            var sceneObject = new SceneObject
            {
                GameObject = timePhysicsGO,
                TimePhysicsObject2D = timePhysicsObject2D,
                SimulatedTransform = timePhysicsGO.transform,
                RealTransform = timePhysicsObject2D.transform
            };
            
            _gameObjectToSceneObjectDict[timePhysicsGO] = sceneObject;
            _staticSceneObjectDict[timePhysicsObject2D] = sceneObject;
        }

        /// <summary>
        /// Removal follows the object's type: Dynamic entries come from the dynamic dictionary, and
        /// Static ones, tilemaps included, from the static one. Each failed lookup logs an error
        /// and continues.
        /// </summary>
        public static void RemoveTimePhysicsObject(TimePhysicsObject2D timePhysicsObject2D)
        {
            if (_timePhysicsObjects.Remove(timePhysicsObject2D))
            {
                if (timePhysicsObject2D.TimePhysicsObject2DType == TimePhysicsObject2DType.Dynamic)
                {
                    if(_dynamicSceneObjectDict.TryGetValue(timePhysicsObject2D, out var sceneObject))
                    {
                        // Destroy is deferred to the end of the frame, so the copy remains in the
                        // scene until then.
                        Destroy(sceneObject.GameObject);
                        _dynamicSceneObjectDict.Remove(timePhysicsObject2D);
                    }
                    else
                    {
                        Debug.LogError($"{timePhysicsObject2D.name} found in timePhysicsObjects list but not in dynamicSceneObjects dict.");
                    }

                    // If the first lookup failed, sceneObject is default and its GameObject is
                    // null, which is not looked up: a null Dictionary key throws.
                    if(sceneObject.GameObject is not null && _gameObjectToSceneObjectDict.TryGetValue(sceneObject.GameObject, out var goSceneObject))
                    {
                        _gameObjectToSceneObjectDict.Remove(sceneObject.GameObject);
                    }
                    else
                    {
                        Debug.LogError($"{timePhysicsObject2D.name} found in timePhysicsObjects list but not in colliderToSceneObjects dict.");
                    }

                }
                else if(timePhysicsObject2D.TimePhysicsObject2DType == TimePhysicsObject2DType.Static)
                {
                    if (_staticSceneObjectDict.TryGetValue(timePhysicsObject2D, out var sceneObject))
                    {
                        Destroy(sceneObject.GameObject);
                        _staticSceneObjectDict.Remove(timePhysicsObject2D);
                    }
                    else
                    {
                        Debug.LogError($"{timePhysicsObject2D.name} found in timePhysicsObjects list but not in staticSceneObjects dict.");
                    }
                    
                    if(sceneObject.GameObject is not null && _gameObjectToSceneObjectDict.TryGetValue(sceneObject.GameObject, out var goSceneObject))
                    {
                        _gameObjectToSceneObjectDict.Remove(sceneObject.GameObject);
                    }
                    else
                    {
                        Debug.LogError($"{timePhysicsObject2D.name} found in timePhysicsObjects list but not in colliderToSceneObjects dict.");
                    }
                }
            }
            else
            {
                // Objects that were never registered, or are removed twice, only log an error.
                Debug.LogError($"{timePhysicsObject2D.name} not found in timePhysicsObjects hashSet");
            }
        }
#endregion
        
        public TimePhysics() {}
    }
}
