/*
 * Contract for objects a pawn can interact with: an eligibility check, a press or release
 * callback, and highlight state.
 */
using UnityEngine;
using Desynched.Units;

namespace Desynched.Interact
{
	public interface IInteractable
	{
		public void OnInteract(bool pressed, Pawn interactingPawn);
		public bool CanInteract(Pawn interactingPawn);

		public void SetHighlighted(bool highlight);
		public bool IsHighlighted { get; }
	}
}
