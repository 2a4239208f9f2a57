/*
 * Player health whose maximum comes from PlayerData on the server, with invulnerability converted
 * from seconds to ticks. Changes are forwarded to the player UI and to the game state.
 */
using System;
using Desynched.Units;
using Mirror;
using UnityEngine;

namespace Desynched.Health {
	public class PlayerHealth : EntityHealth {
		public const float PlayerStartHealth = 10f;
		public float SecondsInvulnerableOnHit;

		public void RegisterPlayerUI() {
			OnHealthChanged += PlayerUI.UpdatePlayerHealth;
			PlayerUI.UpdatePlayerHealth(PercentHealth, 0f);
		}

		[Server]
		public void Initialize(PlayerPawn playerPawn, PlayerData playerData) {
			if (!NetworkServer.active) {
				Debug.LogWarning(
					"[Server] function 'System.Void Desynched.Health.PlayerHealth::Initialize(Desynched.Units.PlayerPawn,PlayerData)' called when server was not active");
				return;
			}

			Pawn = playerPawn;
			NetworkmaxHealth = playerData.MaxHealth;
			NetworkcurrentHealth = maxHealth;
			// Seconds are truncated to whole ticks: 0.5 s at 60 ticks per second gives 30.
			invulnerableTicksOnHit = (int)(SecondsInvulnerableOnHit * Time.TimeManager.ticksPerSecond);

			// Runs wherever this instance raises OnHealthChanged, and sends absolute health rather
			// than the percentage.
			OnHealthChanged += (percent, delta) => {
				GameStateManager.UpdatePlayerHealth(playerPawn.IsPlayer1, currentHealth);
			};
		}
	}
}
