/*
 * A plate that stays pressed while any collider overlaps its trigger. Each entering collider is
 * recorded, the first switches the sprite to active, and the plate turns inactive once none
 * remain. Activate and deactivate events fire only on the server, always with TimeMode.Synch.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

namespace Desynched.Interact {
	public class PressurePlate : NetworkBehaviour {
		[SerializeField] private Sprite _activeSprite;
		[SerializeField] private Sprite _inactiveSprite;
		private SpriteRenderer _spriteRenderer;
		[SerializeField] public UnityEvent<Time.TimeMode> _onActivate;
		[SerializeField] public UnityEvent<Time.TimeMode> _onDeactivate;

		public List<Collider2D> _collidersOnTop = new List<Collider2D>();

		public bool IsActive { get; private set; }

		private void Awake() {
			_spriteRenderer = GetComponent<SpriteRenderer>();
		}

		private void SetActive(bool active) {
			IsActive = active;

			if (IsActive) {
				_spriteRenderer.sprite = _activeSprite;
				if (isServer) {
					_onActivate?.Invoke(Time.TimeMode.Synch);
				}
			} else {
				_spriteRenderer.sprite = _inactiveSprite;
				if (isServer) {
					_onDeactivate?.Invoke(Time.TimeMode.Synch);
				}
			}
		}

		private void OnTriggerEnter2D(Collider2D other) {
			// A collider is added again on each entry, and each exit removes one copy: entering
			// twice and exiting once keeps the plate active.
			_collidersOnTop.Add(other);

			if (!IsActive) {
				SetActive(true);
			}
		}

		private void OnTriggerExit2D(Collider2D other) {
			if (_collidersOnTop.Contains(other)) {
				_collidersOnTop.Remove(other);
			}

			if (IsActive && _collidersOnTop.Count == 0) {
				SetActive(false);
			}
		}
	}
}
