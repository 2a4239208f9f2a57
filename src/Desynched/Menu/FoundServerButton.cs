/*
 * Shows one discovered server as a clickable list entry. Awake caches the Button and its child
 * text. Initialize fills in the label and response, stores the callback and wires the click. A
 * click starts a Mirror client at the response's uri and then runs the callback. SetData can
 * refresh the entry without adding another listener.
 */
using System;
using Mirror;
using Mirror.Discovery;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Desynched.Menu
{
    public class FoundServerButton : MonoBehaviour
    {
        private Button               _button;
        private TMP_Text             _text;
        private ServerResponse       _response;
        private Action               _onclicked;
        
        private void Awake()
        {
            _button = GetComponent<Button>();
            _text = GetComponentInChildren<TMP_Text>();
        }
        
        /// <summary>
        /// Create connection to found server on button press
        /// </summary>
        public void Initialize(string text, ServerResponse response, Action OnClicked)
        {
            SetData(text, response);
            _onclicked = OnClicked;
            // This relies on Awake having already cached _button. Each call adds one more
            // listener, so later label or response updates go through SetData.
            _button.onClick.AddListener(OnClick);
        }
        public void SetData(string text, ServerResponse response)
        {
            _response = response;
            _text.SetText(text);
        }

        private void OnClick()
        {
            // Connects to the uri held in the discovery response. The callback runs after that,
            // and the null-conditional skips it when none was given.
            NetworkManager.singleton.StartClient(_response.uri);
            _onclicked?.Invoke();
        }
    }
}
