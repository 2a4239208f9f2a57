using System;
using System.Collections.Generic;
using UnityEngine;
using Desynched.Time;

namespace Desynched.Particles
{
    /// <summary>
    /// Scene-only singleton to manage <see cref="ParticleSystem"/>s.
    /// </summary>
    public class ParticleManager : MonoBehaviour
    {
	    // singleton
	    private static ParticleManager I;

        // add ParticleSystems you want to play to this Dictionary
        private static Dictionary<(string name, TimeMode),ParticleSystem> _pSystems = new Dictionary<(string name, TimeMode),ParticleSystem>();

        // desynched particle effect shader id
        private static readonly int DesyncEffect = Shader.PropertyToID("DesyncEffect");

        /// <summary>
        /// Later duplicates destroy themselves, so the static dictionary is filled only by the
        /// first instance.
        /// </summary>
        private void Awake()
        {
	        // singleton logic 
            if (I && I != this)
            {
                Destroy(gameObject);
                return;
            }

            I = this;

            LoadParticleSystems();
        }

        /// <summary>
        /// Loads existing game objects from the Resources folder into the Dictionary. 
        /// </summary>
        private void LoadParticleSystems()
        {
	        // load all gameobjects from the folder "Resources/ParticleSystems"
            GameObject[] pSystemPrefabs = Resources.LoadAll<GameObject>("ParticleSystems");

            // Each prefab is instantiated twice, once per time mode, under the same name key. The
            // DesyncEffect shader flag marks the past copy. A prefab without a ParticleSystem or
            // Renderer fails here.
            foreach (var pSystemPrefab in pSystemPrefabs)
            {
                // present
                GameObject presentSystemObj = Instantiate(pSystemPrefab, transform, false);
                _pSystems[(pSystemPrefab.name, TimeMode.Synch)] = presentSystemObj.GetComponent<ParticleSystem>();
                presentSystemObj.GetComponent<Renderer>().material.SetInt(DesyncEffect, 0);
                
                // past
                GameObject pastSystemObj = Instantiate(pSystemPrefab, transform, false);
                _pSystems[(pSystemPrefab.name, TimeMode.Desynch)] = pastSystemObj.GetComponent<ParticleSystem>();
                pastSystemObj.GetComponent<Renderer>().material.SetInt(DesyncEffect, 1);
            }
        }

        /// <summary>
        /// Emits particles at the given position and time mode.
        /// </summary>
        public static void Emit(string particleName, ParticleSystem.EmitParams emitParams, int count, TimeMode timeMode)
        {
	        // Throws for unknown names or modes, including any call made before a manager has
	        // loaded.
	        if (_pSystems.TryGetValue((particleName, timeMode), out var system))
		        system.Emit(emitParams, count);
	        else
		        throw new Exception($"Particle system {particleName} not found.");
        }
        
        /// <summary>
        /// Emits one particle at the given position and time mode.
        /// </summary>
        public static void EmitOnce(string particleName, Vector2 position, TimeMode timeMode = TimeMode.Synch)
        {
	        Emit(particleName, new ParticleSystem.EmitParams()
	        {
		        position = position,
	        }, 1, timeMode);
        }
        
        /// <summary>
        /// Emits one particle at the given position and rotation.
        /// </summary>
        public static void EmitOnce(string particleName, Vector2 position, float rotation, TimeMode timeMode = TimeMode.Synch)
        {
	        Emit(particleName, new ParticleSystem.EmitParams()
	        {
		        position = position,
		        rotation = rotation,
	        }, 1, timeMode);
        }
    }
}
