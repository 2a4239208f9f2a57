/*
 * Gives static entry points for changing networked GameObjects across clients. Awake keeps the
 * first instance in _I, and later duplicates remove their own component. Each static method
 * forwards to an instance method on _I that Mirror turns into an RPC: TargetRpc goes to one
 * connection, ClientRpc goes to the clients. The SetActive path first applies the change on the
 * server and then broadcasts it. TryGetGameObjectFromID resolves a netId through the spawned
 * table.
 */
using System;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Desynched.Network
{
    public class NetworkHelper : NetworkBehaviour
    {
        /// <summary>
        /// Set by the first Awake. Every static method dereferences this field, so a NetworkHelper
        /// must exist before any of them is called.
        /// </summary>
        private static NetworkHelper _I;

        private void Awake()
        {
            if (_I != null)
            {
                Debug.Log("Duplicate network helper");
                // Destroys only this component and leaves the duplicate's GameObject in place.
                Destroy(this);
                return;
            }
            _I = this;
        }

        #region TargetRPC

        #region TargetRPC_GameObjectSetActive

        /// <summary>
        /// A TargetRPC to set a GameObject active or inactive on a specific client
        /// Mainly used to instantiate gameobjects only on one client
        /// </summary>
        /// <param name="targetClient">The client to send the command to</param>
        /// <param name="go">The NetworkIdentity target GameObject</param>
        /// <param name="active">Set Active Bool</param>
        public static void TargetRPC_GameObjectSetActive(NetworkConnection targetClient, GameObject go, bool active)
        {
            _I._TargetRPC_GameObjectSetActive(targetClient, go, active);

        }

        /// <summary>
        /// Mirror runs this only on the targetClient connection. Mirror writes a GameObject
        /// argument by its network identity, so go must be a spawned networked object.
        /// </summary>
        [TargetRpc]
        private void _TargetRPC_GameObjectSetActive(NetworkConnection targetClient, GameObject go, bool active)
        {
            go.SetActive(active);
        }

        #endregion

        #endregion

        #region RPC

        #region RPC_GameObjectSetActive

        public static void RPC_GameObjectSetActive(GameObject go, bool active)
        {
            _I._GameObjectSetActive(go, active);
        }

        private void _GameObjectSetActive(GameObject go, bool active)
        {
            // A client call throws here, before any object changes.
            if (!isServer)
                throw new Exception("client tried to network set gameObject active");
            
            go.SetActive(active);
            
            // The server has already applied the change, and this call repeats it on the clients.
            this._RPC_GameObjectSetActive(go, active);
        }

        /// <summary>
        /// includeOwner = false leaves out the client that owns this helper's object.
        /// </summary>
        [ClientRpc(includeOwner = false)]
        private void _RPC_GameObjectSetActive(GameObject go, bool active)
        {
            //can be called on client edge
            if (go == null)
                throw new Exception("Network GameObjectSetActive failed, GO null");
            go.SetActive(active);
        }

        #endregion
        
        #region RPC_GameObjectSetLayer

        public static void RPC_GameObjectSetLayer(GameObject go, int nameToLayer)
        {
            // Unlike the SetActive path, this has no server check and does not change the layer
            // locally before the ClientRpc.
            _I._RPC_GameObjectSetLayer(go, nameToLayer);
        }

        /// <summary>
        /// nameToLayer is a layer index, such as the value LayerMask.NameToLayer returns, and
        /// LayerToName turns it back into a name for the log.
        /// </summary>
        [ClientRpc]
        private void _RPC_GameObjectSetLayer(GameObject go, int nameToLayer)
        {
            Debug.Log($"Layer changed for {go.name} to {LayerMask.LayerToName(nameToLayer)}");
            go.layer = nameToLayer;
        }
        #endregion
        
        #region RPC_GameObjectSetActiveWithLayer

        public static void RPC_GameObjectSetActiveWithLayer(GameObject go, int nameToLayer, bool active)
        {
            _I._RPC_GameObjectSetActiveWithLayer(go, nameToLayer, active);
        }

        [ClientRpc]
        private void _RPC_GameObjectSetActiveWithLayer(GameObject go, int nameToLayer, bool active)
        {
            // The layer is set before activation, so the object is already on its new layer when
            // it is enabled.
            go.layer = nameToLayer;
            go.SetActive(active);
        }
        #endregion

        #endregion

        #region Helper Functions

        public static bool TryGetGameObjectFromID(uint netId, out GameObject gameObject)
        {
            gameObject = null;
            // A netId that is not in spawned leaves gameObject null and returns false.
            if (NetworkIdentity.spawned.TryGetValue(netId, out var identity))
            {
                gameObject = identity.gameObject;
                return true;
            }
            return false;
        }
        

        #endregion
    }
}
