/*
 * A single pause menu instance reached through the static I; extra instances destroy themselves in
 * Awake, and the static SetActive and Toggle show or hide its GameObject.
 */
using Desynched.Network;
using Desynched.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Desynched.Menu
{
    public class PauseMenu : MonoBehaviour
    {
        public static PauseMenu I;
        
        [SerializeField] private Button Quit;
        
        private void Awake()
        {
            if (I && I != this)
            {
                Destroy(gameObject);
                return;
            }

            I = this;
        }
        
        private void Start()
        {
            Quit.onClick.AddListener(Button_Quit);
        }
        
        private void Button_Quit()
        {
            DesynchedNetworkManager.Quit();
            // Quitting also hides the menu.
            SetActive(false);
        }
        
        /// <summary>
        /// Needs an instance whose Awake has run, since it reads I.
        /// </summary>
        public static void SetActive(bool enable) => I.gameObject.SetActive(enable);

        public static void Toggle() => SetActive(!I.gameObject.activeSelf);
    }
}
