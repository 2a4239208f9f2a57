/*
 * A networked pickup shows a weapon sprite chosen by its synced WeaponName. When a pawn interacts,
 * it spawns that weapon for the pawn's connection, equips it and destroys itself. Create sets the
 * name before spawning. Setup then runs on the server and on each non-host client, loading the
 * weapon prefab from Resources and rebuilding a trigger collider around the new sprite. OnInteract
 * and CanInteract depend on the prefab and weapon that Setup loaded.
 */
using System;
using Desynched.Audio;
using Desynched.Units;
using Desynched.Weapons;
using Mirror;
using UnityEngine;

namespace Desynched.Interact {
	[RequireComponent(typeof(SpriteRenderer))]
	public class Pickup_Weapon : NetworkBehaviour, IInteractable {
		private const string PATH_PREFAB = "NetworkPrefabs/Interact/Pickups/Pickup_Weapon";

		private static readonly int DesyncEffect = Shader.PropertyToID("DesyncEffect");

		[SyncVar] public string WeaponName;
		public string NetworkWeaponName { get => WeaponName; set => GeneratedSyncVarSetter(value, ref WeaponName, 1UL << 0, null); }

		private SpriteRenderer _spriteRenderer;
		private GameObject _weaponPrefab;
		private Weapon_Base _weaponPrefabWeapon;

		private void Awake() {
			_spriteRenderer = gameObject.GetSpriteRenderer();
			// Reading material gives this renderer its own copy, so turning the desync effect off
			// here affects only this pickup.
			_spriteRenderer.material.SetInt(DesyncEffect, 0);
		}

		/// <summary>
		/// The server loads the weapon prefab that OnInteract hands out, and builds the sprite and
		/// collider, from WeaponName.
		/// </summary>
		public override void OnStartServer() {
			Setup();
		}

		/// <summary>
		/// Each remote client loads the prefab and builds the sprite and collider locally from the
		/// synced WeaponName; the host did so in OnStartServer.
		/// </summary>
		public override void OnStartClient() {
			if (isServer) return;
			Setup();
		}

		public static Pickup_Weapon Create(string weaponPrefabName) {
			var pickupWeaponGameObject = Instantiate(Resources.Load<GameObject>(PATH_PREFAB));
			var pickupWeapon = pickupWeaponGameObject.GetComponent<Pickup_Weapon>();
			// The name is set before spawning so it arrives with the spawn and is present when
			// clients run Setup.
			pickupWeapon.NetworkWeaponName = weaponPrefabName;
			return pickupWeapon;
		}

		private void Setup() {
			// 'is null' checks only the C# reference; a destroyed renderer is caught by the check
			// that follows.
			if (_spriteRenderer is null) {
				_spriteRenderer = gameObject.GetSpriteRenderer();
			}

			if (!_spriteRenderer) {
				return;
			}

			if (!string.IsNullOrEmpty(WeaponName)) {
				_weaponPrefab = Resources.Load<GameObject>("NetworkPrefabs/Weapons/" + WeaponName);
				if (_weaponPrefab == null) {
					return;
				}

				_weaponPrefabWeapon = _weaponPrefab.GetComponent<Weapon_Base>();

				var sprite = _weaponPrefab.GetComponentInChildren<SpriteRenderer>().sprite;
				if (!sprite) {
					return;
				}

				_spriteRenderer.sprite = sprite;

				// Any old polygon colliders are destroyed and a new one is added after the sprite
				// changes, so its shape follows the weapon sprite; it is a trigger so it detects
				// overlaps without blocking.
				if (GetComponent<PolygonCollider2D>() != null) {
					foreach (var item in GetComponents<PolygonCollider2D>()) {
						Destroy(item);
					}

					var pCollider = gameObject.AddComponent<PolygonCollider2D>();
					pCollider.isTrigger = true;
				} else {
					var pCollider = gameObject.AddComponent<PolygonCollider2D>();
					pCollider.isTrigger = true;
				}
			} else {
				// An empty or null name throws instead of leaving a blank pickup.
				throw new Exception($"Weapon string missing on WeaponPickup {name} {netId}" + WeaponName);
			}
		}

		[Server]
		public void OnInteract(bool pressed, Pawn interactingPawn) {
			if (!NetworkServer.active) {
				Debug.LogWarning("[Server] function 'System.Void Desynched.Interact.Pickup_Weapon::OnInteract(System.Boolean,Desynched.Units.Pawn)' called when server was not active");
				return;
			}

			if (!pressed) {
				return;
			}

			// The equip check is repeated on the server when the interaction arrives.
			if (!interactingPawn.CanEquipWeapon(_weaponPrefabWeapon)) {
				return;
			}

			var gunItself = Instantiate(_weaponPrefab);
			// The spawned weapon is owned by the interacting pawn's client connection.
			NetworkServer.Spawn(gunItself, interactingPawn.NetworkPawnController.netIdentity.connectionToClient);

			interactingPawn.EquipWeapon(gunItself.GetComponent<Weapon_Base>());

			// Plays on the server or host; the RPC plays it on the other clients.
			AudioManager.PlaySoundAtPosition(transform.position, "weaponequip");
			RPC_PlayEquipSound();

			// Destroying through NetworkServer removes the pickup on every client.
			NetworkServer.Destroy(gameObject);
		}

		[ClientRpc(includeOwner = false)]
		private void RPC_PlayEquipSound() {
			// The host already played the sound in OnInteract.
			if (isServer) return;
			AudioManager.PlaySoundAtPosition(transform.position, "weaponequip");
		}

		public bool CanInteract(Pawn interactingPawn) {
			return interactingPawn.CanEquipWeapon(_weaponPrefabWeapon);
		}

		public void SetHighlighted(bool highlight) {
			_spriteRenderer.SetHighlighted(highlight);
			IsHighlighted = highlight;
		}

		public bool IsHighlighted { get; set; }
	}
}
