/*
 * Builds the player's input actions in code rather than loading them. The constructor creates an
 * InputActionAsset with a single "Gameplay" map, and GameplayActions adds its five actions and
 * their bindings to that map. Callers reach the actions through Gameplay, and no action reports
 * input until Enable is called on the whole asset.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The player's input actions, as Unity generates them from the input-actions asset: the
/// "Gameplay" map with WASD movement, left and right mouse button, R (reload) and E (interact).
/// </summary>
public class PlayerInputs
{
    public InputActionAsset asset { get; }
    public GameplayActions Gameplay { get; }

    public PlayerInputs()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        Gameplay = new GameplayActions(asset.AddActionMap("Gameplay"));
    }

    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();

    public class GameplayActions
    {
        public InputAction MovementInput { get; }
        public InputAction PrimaryAction { get; }
        public InputAction SecondaryAction { get; }
        public InputAction TertiaryAction { get; }
        public InputAction Interact { get; }

        /// <summary>
        /// This runs from the constructor, before any Enable, because the Input System does not
        /// accept new actions on a map that is enabled.
        /// </summary>
        public GameplayActions(InputActionMap map)
        {
            MovementInput = map.AddAction("MovementInput", InputActionType.Value);
            // The 2DVector composite merges the four keys into one Vector2 value; holding W and D
            // together gives about (0.71, 0.71), as the composite normalizes by default.
            MovementInput.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
            PrimaryAction = map.AddAction("PrimaryAction", InputActionType.Button, "<Mouse>/leftButton");
            SecondaryAction = map.AddAction("SecondaryAction", InputActionType.Button, "<Mouse>/rightButton");
            TertiaryAction = map.AddAction("TertiaryAction", InputActionType.Button, "<Keyboard>/r");
            Interact = map.AddAction("Interact", InputActionType.Button, "<Keyboard>/e");
        }
    }
}
