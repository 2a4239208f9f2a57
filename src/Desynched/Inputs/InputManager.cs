/*
 * Holds one shared PlayerInputs instance, enabled while this component is enabled. It also counts
 * blocks on each action map: Add raises a map's count and disables the map, and Remove lowers the
 * count and re-enables the map once it reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Desynched.Inputs {
	public class InputManager : MonoBehaviour {
		private static PlayerInputs inputs;
		private static readonly IDictionary<string, int> mapStates = new Dictionary<string, int>();

		public static PlayerInputs Inputs {
			get {
				if (inputs != null) {
					return inputs;
				}

				return inputs = new PlayerInputs();
			}
		}

		private void Awake() {
			if (inputs != null) {
				return;
			}

			inputs = new PlayerInputs();
		}

		private void OnEnable() {
			Inputs.Enable();
		}

		private void OnDisable() {
			Inputs.Disable();
		}

		private void OnDestroy() {
			// Clearing the instance lets the Inputs getter or the next Awake create a fresh one.
			inputs = null;
		}

		public static void Add(string mapName) {
			mapStates.TryGetValue(mapName, out var state);

			mapStates[mapName] = state + 1;

			UpdateMapState(mapName);
		}

		public static void Remove(string mapName) {
			mapStates.TryGetValue(mapName, out var state);

			// The count is clamped at zero, so Remove followed by Add gives 1 and leaves the map
			// disabled.
			mapStates[mapName] = Mathf.Max(state - 1, 0);

			UpdateMapState(mapName);
		}

		private static void UpdateMapState(string mapName) {
			if (mapStates[mapName] > 0) {
				Inputs.asset.FindActionMap(mapName).Disable();
			} else {
				Inputs.asset.FindActionMap(mapName).Enable();
			}
		}
	}
}
