/*
 * Networked health shared by a present object and its desync and sync clones, which register with
 * the present object through InitializeAsClone. ReceiveStatusEffect and ReverseStatusEffect always
 * work from the present object. They pick the clone for a copyId, then apply or undo damage and
 * healing through ApplyStatusEffect or UndoStatusEffect. Each copy then goes through
 * EvaluateCurrentHP, which tracks death on the present object, clamps to maxHealth and raises
 * OnHealthChanged. On the server that event comes from EvaluateCurrentHP; on clients it comes from
 * the SyncVar hook. Invulnerability is a per-tick table that is filled by hits that are not
 * replays.
 */
using System;
using System.Collections.Generic;
using Desynched.Time;
using Desynched.Units;
using Mirror;
using UnityEngine;

namespace Desynched.Health {
	public abstract class EntityHealth : NetworkBehaviour {
		/// <summary>
		/// Clones are kept in registration order, and a clone's position in the list is the copyId
		/// that callers pass in. Only the present object's lists are ever filled.
		/// </summary>
		private readonly List<EntityHealth> desyncEntityHealths = new List<EntityHealth>();
		private readonly List<EntityHealth> syncEntityHealths = new List<EntityHealth>();

		/// <summary>
		/// Server changes reach clients, where the hook raises OnHealthChanged.
		/// </summary>
		[SerializeField] [ReadOnly] [SyncVar(hook = nameof(Hook_OnCurrentHealthSyncVar))]
		protected float currentHealth;
		public float NetworkcurrentHealth { get => currentHealth; set => GeneratedSyncVarSetter(value, ref currentHealth, 1UL << 0, Hook_OnCurrentHealthSyncVar); }

		[SyncVar] protected float maxHealth;
		public float NetworkmaxHealth { get => maxHealth; set => GeneratedSyncVarSetter(value, ref maxHealth, 1UL << 1, null); }
		/// <summary>
		/// The number of extra ticks after a hit during which damage is skipped; zero or less
		/// disables invulnerability.
		/// </summary>
		protected int invulnerableTicksOnHit;

		/// <summary>
		/// Entries are only ever set to true, and none are ever removed.
		/// </summary>
		private readonly Dictionary<int, bool> invulnerabilityTicks = new Dictionary<int, bool>();
		private EntityHealth PresentEntityHealth;
		private EntityHealth DesyncEntityHealth;
		private EntityHealth SyncEntityHealth;
		protected bool IsDead;

		protected List<IStatusEffect> StatusEffects = new List<IStatusEffect>();
		/// <summary>
		/// int.MaxValue means alive, so a death at any tick compares as earlier than it.
		/// </summary>
		protected int TickDiedAt = int.MaxValue;

		protected TimeObjectType TimeObjectType;

		public ITimeObject OwnerTimeObject;

		[HideInInspector] public Pawn Pawn;

		protected bool IsDesyncCopy => TimeObjectType == TimeObjectType.Desync;
		protected bool IsSyncCopy => TimeObjectType == TimeObjectType.Sync;
		protected bool IsPresentObject => TimeObjectType == TimeObjectType.PresentObject;

		public event Action<float, float> OnHealthChanged;

		/// <summary>
		/// The ratio is not clamped below zero, so health pushed past zero gives a negative ratio:
		/// -2 of 10 gives -0.2.
		/// </summary>
		public float PercentHealth => currentHealth / maxHealth;

		protected virtual void Awake() {
			Pawn = GetComponent<Pawn>();
		}

		public override void OnStartServer() {
			// Only the present object takes its owner from its own Pawn; clones get
			// OwnerTimeObject from InitializeAsClone.
			if (!IsPresentObject) {
				return;
			}

			OwnerTimeObject = Pawn as ITimeObject;
		}

		protected virtual void ApplyDamage(float damageAmount) {
			NetworkcurrentHealth = currentHealth - damageAmount;
		}

		protected virtual void ApplyHeal(float healAmount) {
			NetworkcurrentHealth = currentHealth + healAmount;
		}

		protected virtual void EvaluateCurrentHP(float previous, int currentTick) {
			// if this occurs after our death will mark a tick earlier than our "TickDiedAt", then it's relevant information.
			var resurrection = currentHealth <= 0f && currentTick < TickDiedAt;


			// A change under 0.01 counts as no change, so 5 going to 4.995 returns early. The
			// exception is a death at a tick earlier than the recorded one.
			if (Math.Abs(previous - currentHealth) < 0.01f && !resurrection) return;
			var deltaHealth = currentHealth - previous;

			// Death is tracked only on the present object. Reaching zero marks death or moves
			// TickDiedAt earlier, and rising above zero revives.
			if (IsPresentObject) {
				if (currentHealth <= 0f) {
					if (!IsDead || resurrection) {
						OnDeath(true, currentTick);
					}
				} else if (IsDead && currentHealth > 0f) {
					OnDeath(false, currentTick);
				}
			}

			// Overheal is clamped after deltaHealth is taken: 9 + 3 with a max of 10 ends at 10,
			// but the reported delta is 3.
			if (currentHealth >= maxHealth) {
				NetworkcurrentHealth = maxHealth;
			}

			HealthChanged(deltaHealth);
		}

		/// <summary>
		/// Applies an effect to the right timeline objects. copyId must be a valid index into
		/// desyncEntityHealths. A sync copy exists for copyId only when the list has at least
		/// copyId + 1 entries.
		/// </summary>
		public virtual void ReceiveStatusEffect(StatusEffect statusEffect, int tick, int copyId, TimeActionArgs args) {
			if (copyId < 0) {
				throw new Exception("Copy ID < 0");
			}

			// Anything other than Realtime is treated as a replay, so invulnerability is neither
			// checked nor granted.
			var isReplay = args.TimeActionMode != TimeActionMode.Realtime;
			// Only the present object holds the clone lists, so every lookup starts there.
			var presentObject = IsPresentObject ? this : PresentEntityHealth;

			//find previous hp
			var presentPrevHp = presentObject.currentHealth;
			var desyncObject = presentObject.desyncEntityHealths[copyId];
			var hpDesyncPrev = desyncObject.currentHealth;

			EntityHealth syncObject = null;
			var hpSyncPrev = -1f;
			if (presentObject.syncEntityHealths.Count > copyId) {
				syncObject = presentObject.syncEntityHealths[copyId];
				hpSyncPrev = syncObject.currentHealth;
			}

			//if actioncode is 'present', they came from server to present object, and effects on desync / sync objects don't count
			if (args.TimeActionTarget == TimeActionTarget.PresentObject) {
				presentObject.ApplyStatusEffect(statusEffect, tick, isReplay);
				// Replay skips evaluation, so no death or health events fire while history is
				// re-run.
				if (args.TimeActionMode != TimeActionMode.Replay) {
					presentObject.EvaluateCurrentHP(presentPrevHp, tick);
				}

				return;
			}

			// In realtime Synch mode the hit lands on the present, desync and sync copies
			// together, each evaluated against its own earlier HP.
			if (args.TimeActionMode == TimeActionMode.Realtime) {
				if (args.TimeMode == TimeMode.Synch) {
					presentObject.ApplyStatusEffect(statusEffect, tick, false);
					presentObject.EvaluateCurrentHP(presentPrevHp, tick);
					desyncObject.ApplyStatusEffect(statusEffect, tick, false);
					desyncObject.EvaluateCurrentHP(hpDesyncPrev, tick);
					if (syncObject) {
						syncObject.ApplyStatusEffect(statusEffect, tick, false);
						syncObject.EvaluateCurrentHP(hpSyncPrev, tick);
					}
				} else //desync
				{
					// This keeps the HP from before any rewind. The final evaluation after the
					// replay compares against it, while presentPrevHp is re-read after the rewind
					// for the case where the hit kills.
					var presentHpPrev = presentObject.currentHealth;


					if (OwnerTimeObject == null) {
						Debug.LogError(
							$"{name} id {netId} no Owner: {statusEffect} on tick: {tick}, {args}");
					}

					var currentTick = OwnerTimeObject.CurrentTick;
					// A hit dated after the owner's current tick is tolerated only if the present
					// object had already died by then.
					if (currentTick < tick && presentObject.TickDiedAt > currentTick) {
						Debug.LogError(
							$"{name} id {netId} tick: {currentTick} behind tick: {statusEffect} on tick: {tick}, {args}");
						throw new Exception("TimeObject is behind tick, shouldn't yet be possible.");
					}

					//rewind
					if (currentTick > tick) {
						TimeManager.RewindTimeActions(OwnerTimeObject, currentTick, tick, new TimeActionArgs {
							TimeActionMode = TimeActionMode.Replay,
							TimeActionTarget = TimeActionTarget.PresentObject
						});
						presentPrevHp = presentObject.currentHealth;
					}

					var stillAlive =
						presentObject.ApplyStatusEffect(statusEffect, tick, false);
					// The desync copy is hit only when the hit's tick equals
					// TimeManager.desyncTick.
					if (tick == TimeManager.desyncTick) {
						desyncObject.ApplyStatusEffect(statusEffect, tick, false);
						desyncObject.EvaluateCurrentHP(hpDesyncPrev, tick);
					}

					// A killing hit is evaluated at its own tick, and later actions are not
					// replayed.
					if (!stillAlive) {
						presentObject.EvaluateCurrentHP(presentPrevHp, tick);
					} else {
						//replay timeline until present or until we're at health again, since there may have been up-ticks in health

						var tickOfHealthEffect = TimeManager.ReplayTimeActions(OwnerTimeObject, tick,
							currentTick,
							() => presentObject.currentHealth > 0,
							new TimeActionArgs {
								TimeActionTarget = TimeActionTarget.PresentObject,
								TimeActionMode = TimeActionMode.Replay
							});
						// The replay runs under the condition that HP stays above zero. A result
						// of -1 falls back to currentTick, so the change is evaluated at the
						// present tick.
						if (tickOfHealthEffect == -1) {
							tickOfHealthEffect = currentTick;
						}

						presentObject.EvaluateCurrentHP(presentHpPrev, tickOfHealthEffect);
					}
				}

				return; //base call from realtime mode.
			}

			// A non-realtime action aimed at a copy touches only that mode's copy. It also touches
			// the present object when the owner is a player currently in that same mode.
			if (args.TimeMode == TimeMode.Synch) {
				if (!syncObject) {
					return;
				}

				syncObject.ApplyStatusEffect(statusEffect, tick, isReplay);
				if (args.TimeActionMode != TimeActionMode.Replay) {
					syncObject.EvaluateCurrentHP(hpSyncPrev, tick);
				}

				if (OwnerTimeObject.GetTimeMode() == TimeMode.Synch && OwnerTimeObject.GetIsPlayer()) {
					presentObject.ApplyStatusEffect(statusEffect, tick, isReplay);
					presentObject.EvaluateCurrentHP(presentPrevHp, tick);
				}
			} else if (args.TimeMode == TimeMode.Desynch) {
				desyncObject.ApplyStatusEffect(statusEffect, tick, isReplay);
				if (args.TimeActionMode != TimeActionMode.Replay) {
					desyncObject.EvaluateCurrentHP(hpDesyncPrev, tick);
				}

				if (OwnerTimeObject.GetTimeMode() == TimeMode.Desynch && OwnerTimeObject.GetIsPlayer()) {
					presentObject.ApplyStatusEffect(statusEffect, tick, isReplay);
					presentObject.EvaluateCurrentHP(presentPrevHp, tick);
				}
			} else {
				throw new Exception($"Unexpected combination: {tick} {args}");
			}
		}

		/// <summary>
		/// Returns true while health stays above zero. Replays ignore invulnerability and do not
		/// grant new invulnerability.
		/// </summary>
		protected bool ApplyStatusEffect(StatusEffect statusEffect, int tick, bool isReplay) {
			//Apply
			if (statusEffect.Damage > 0f) {
				// During replay damage always lands; otherwise an invulnerable tick swallows the
				// whole hit, and a hit that lands starts a new window.
				if (isReplay || !IsInvulnerable(tick)) {
					ApplyDamage(statusEffect.Damage);
					if (!isReplay) {
						TryAssignInvulnerabilityTime(tick);
					}
				} else {
					Debug.Log(
						$"{name} avoids damage since they were invulnerable on tick {tick}");
				}
			}

			if (statusEffect.Healing > 0f) {
				ApplyHeal(statusEffect.Healing);
			}

			// Force moves only the present pawn, and never during replay.
			if (statusEffect.Force != null && IsPresentObject) {
				if (!isReplay) {
					Pawn.ApplyForce(statusEffect.Force);
				}
			}

			if (statusEffect.IStatusEffect != null) {
				StatusEffects.Add(statusEffect.IStatusEffect);
			}

			return currentHealth > 0f;
		}


		/// <summary>
		/// Ticks from tick to tick + invulnerableTicksOnHit are marked, both ends included: a hit
		/// at 100 with 5 marks ticks 100 to 105, which is six entries.
		/// </summary>
		protected void TryAssignInvulnerabilityTime(int tick) {
			if (invulnerableTicksOnHit <= 0) return;

			var end = tick + invulnerableTicksOnHit;
			for (var i = tick; i <= end; i++) {
				invulnerabilityTicks[i] = true;
			}

			OnInvulnerabilityApplied(tick, invulnerableTicksOnHit);
		}

		public bool GetIsInvulnerable(int tick) {
			if (!IsPresentObject) {
				// A clone answers from the present object's table rather than its own.
				return PresentEntityHealth.IsInvulnerable(tick);
			}

			return IsInvulnerable(tick);
		}

		protected bool IsInvulnerable(int tick) {
			if (invulnerabilityTicks.TryGetValue(tick, out var invulnerable)) {
				return invulnerable;
			}

			return false;
		}

		protected virtual void OnInvulnerabilityApplied(int tickAppliedAt, int tickAmount) {
			Pawn.StartInvulnerabilityEffect(tickAmount);
		}

		public virtual void ReverseStatusEffect(StatusEffect statusEffect, int tick, int copyId,
			TimeActionArgs args) {
			if (copyId < 0) {
				throw new Exception("Copy ID < 0");
			}

			var presentObject = IsPresentObject ? this : PresentEntityHealth;

			//find previous hp
			var presentPrevHp = presentObject.currentHealth;
			var desyncObject = presentObject.desyncEntityHealths[copyId];
			var hpDesyncPrev = desyncObject.currentHealth;

			EntityHealth syncObject = null;
			var hpSyncPrev = -1f;
			if (presentObject.syncEntityHealths.Count > copyId) {
				syncObject = presentObject.syncEntityHealths[copyId];
				hpSyncPrev = syncObject.currentHealth;
			}

			// Clear undoes the effect on every copy, whatever the time mode, and evaluates each
			// one.
			if (args.TimeActionMode == TimeActionMode.Clear) {
				//apply to all, regardless of time mode
				presentObject.UndoStatusEffect(statusEffect);
				presentObject.EvaluateCurrentHP(presentPrevHp, tick);
				desyncObject.UndoStatusEffect(statusEffect);
				desyncObject.EvaluateCurrentHP(hpDesyncPrev, tick);
				if (syncObject) {
					syncObject.UndoStatusEffect(statusEffect);
					syncObject.EvaluateCurrentHP(hpSyncPrev, tick);
				}
			} else if (args.TimeActionTarget == TimeActionTarget.PresentObject) {
				presentObject.UndoStatusEffect(statusEffect);
				if (args.TimeActionMode != TimeActionMode.Replay) {
					presentObject.EvaluateCurrentHP(presentPrevHp, tick);
				}
			} else if (args.TimeMode == TimeMode.Desynch) {
				desyncObject.UndoStatusEffect(statusEffect);
				if (args.TimeActionMode != TimeActionMode.Replay) {
					desyncObject.EvaluateCurrentHP(hpDesyncPrev, tick);
				}
			} else if (args.TimeMode == TimeMode.Synch) {
				if (!syncObject) {
					return;
				}

				syncObject.UndoStatusEffect(statusEffect);
				if (args.TimeActionMode != TimeActionMode.Replay) {
					syncObject.EvaluateCurrentHP(hpSyncPrev, tick);
				}
			} else {
				throw new Exception($"unexpected point reached: {args}");
			}
		}

		/// <summary>
		/// Damage is undone by healing the same amount and healing by damaging it. Force, ongoing
		/// effects and invulnerability ticks are left as they are.
		/// </summary>
		protected virtual void UndoStatusEffect(StatusEffect statusEffect) {
			if (statusEffect.Damage > 0f) {
				ApplyHeal(statusEffect.Damage);
			}

			if (statusEffect.Healing > 0f) {
				ApplyDamage(statusEffect.Healing);
			}
		}

		protected virtual void Hook_OnCurrentHealthSyncVar(float oldHealth, float newHealth) {
			// The hook is skipped before spawn and on the server or host, which raise the event
			// from EvaluateCurrentHP, so each side fires once per change.
			if (!networkSpawned) {
				return;
			}

			if (isServer) {
				return;
			}

			HealthChanged(newHealth - oldHealth);
		}

		protected virtual void HealthChanged(float delta) {
			if (isServer && delta < 0f) {
				//delta < 0 ensures we don't start TakeDamage FX when resurrecting / originating from last tick when we healed when killing
				Pawn.StartHitEffect();
			}

			OnHealthChanged?.Invoke(
				PercentHealth,
				delta);
		}

		public virtual void Tick() {
			if (StatusEffects.Count <= 0) return;
			// Each ongoing effect's tick lands like a replayed hit (no invulnerability either way);
			// finished effects are dropped.
			var previous = currentHealth;
			// The loop runs over a copy, so finished effects can be removed mid-loop. Every effect
			// is measured against one shared previous HP and evaluated once as a combined delta.
			foreach (var statusEffect in StatusEffects.ToArray()) {
				ApplyStatusEffect(statusEffect.Tick(), OwnerTimeObject.CurrentTick, true);
				if (statusEffect.GetRemainingTicks() <= 0) StatusEffects.Remove(statusEffect);
			}
			EvaluateCurrentHP(previous, OwnerTimeObject.CurrentTick);
		}

		protected virtual void OnDeath(bool died, int tickDiedAt) {
			IsDead = died;
			// Reviving resets to int.MaxValue, so a later death at any tick is recorded.
			TickDiedAt = IsDead ? tickDiedAt : int.MaxValue;
			Pawn.Death(died, tickDiedAt);
		}

		public virtual void InitializeAsClone(EntityHealth entityHealth, TimeObjectType timeObjectType,
			ITimeObject instigator) {
			// The clone starts at the present object's current and maximum health. Desync and Sync
			// clones join the present object's list, and their list index becomes their copyId;
			// other types are not added.
			TimeObjectType = timeObjectType;
			PresentEntityHealth = entityHealth;

			NetworkcurrentHealth = entityHealth.currentHealth;
			NetworkmaxHealth = entityHealth.maxHealth;

			OwnerTimeObject = instigator;

			if (timeObjectType == TimeObjectType.Desync) {
				entityHealth.DesyncEntityHealth = this;
				entityHealth.desyncEntityHealths.Add(this);
			} else if (timeObjectType == TimeObjectType.Sync) {
				entityHealth.SyncEntityHealth = this;
				entityHealth.syncEntityHealths.Add(this);
			}
		}
	}
}
