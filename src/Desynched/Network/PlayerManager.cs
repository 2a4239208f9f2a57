/*
 * Tracks the two players by network id. _playerControllers maps player id 1 or 2 to a controller
 * netId, and Mirror replicates it to clients. _playerPawns maps a controller netId to its pawn's
 * netId and is local to each machine. Every lookup resolves stored netIds through
 * NetworkIdentity.spawned, so entries must refer to spawned objects. Awake lets the newest
 * PlayerManager replace the previous one.
 */
using System.Collections.Generic;
using Desynched.Player;
using Desynched.Units;
using Mirror;
using UnityEngine;

namespace Desynched.Network
{
    public class PlayerManager : NetworkBehaviour
    {
        public static PlayerManager I;
        /// <summary>
        /// Mirror replicates changes made on the server to clients, which is why UnRegisterPlayer
        /// removes from it only when isServer.
        /// </summary>
        private readonly SyncDictionary<int, uint> _playerControllers = new();   
        /// <summary>
        /// Not synchronized, so each machine holds only the pawns registered on it.
        /// </summary>
        private Dictionary<uint, uint> _playerPawns = new();
        
        public static void RegisterPlayer(PlayerController controller, int id)
        {
            // The only accepted ids are 1 and 2. For example, 0 or 3 throws before anything is
            // stored.
            if (id < 1 || id > 2)
            {
                throw new System.Exception("Player ID out of range, can only be 1 or 2");
            }
            // A netId of 0 marks an object that isn't spawned, and spawned could never resolve it
            // later.
            if(controller.netId == 0)
            {
                throw new System.Exception("PlayerController netID 0, not spawned yet?");
                
            }
            Debug.Log($"Registering Player: {controller}");
            
            // Indexer assignment overwrites, so registering the same id again replaces the earlier
            // controller.
            I._playerControllers[id] = controller.netId;
        }
        
        public static void RegisterPlayerPawn(PlayerController controller, PlayerPawn pawn)
        {
            if(controller.netId == 0)
            {
                throw new System.Exception("PlayerController netID 0, not spawned yet?");
            }
            if(pawn.netId == 0)
            {
                throw new System.Exception("PlayerPawn netID 0, not spawned yet?");
            }
            I._playerPawns[controller.netId] = pawn.netId;
        }
        
        public static void UnRegisterPlayer(PlayerController controller)
        {
            if (I == null)
            {
                return;
            }
            if (I.isServer)
            {
                I._playerControllers.Remove(controller.PlayerId);
            }
            I._playerPawns.Remove(controller.netId);
        }
        
        public static List<PlayerPawn> GetPlayerPawns()
        {
            List<PlayerPawn> pawns = new List<PlayerPawn>();
            //get player pawns
            foreach (var pair in I._playerPawns)
            {
                // Indexing spawned throws if a registered pawn is no longer spawned, so such
                // entries have to be removed through UnRegisterPlayer.
                GameObject playerPawnGO = NetworkIdentity.spawned[pair.Value].gameObject;
                if (playerPawnGO)
                {
                    //should never be null
                    if (playerPawnGO.TryGetComponent(out PlayerPawn pawn))
                    {
                        pawns.Add(pawn);
                    }
                }
            }
            return pawns;
        }
        public static PlayerController GetPlayer(int id)
        {
            // Two lookups run here: player id to netId, then netId to spawned identity. A missing
            // key at either step throws.
            return NetworkIdentity.spawned[I._playerControllers[id]].gameObject.GetComponent<PlayerController>();
        }



        public static PlayerController GetRemotePlayerController()
        {
            if (!PlayerController.LocalPlayerExists)
            {
                return null;
            }
            //return the other player
            foreach (var item in I._playerControllers.Values)
            {
                GameObject playerGO = NetworkIdentity.spawned[item].gameObject;
                // With at most two registered controllers, the first one that isn't the local
                // player's object is the remote one. If only the local player is registered, the
                // method returns null.
                if (playerGO != PlayerController.LocalPlayerContr.gameObject)
                {
                    return playerGO.GetComponent<PlayerController>();
                }
            }
            return null;
        }

        public static GameObject GetOtherPlayerGameObject()
        {
            // Null as long as GetRemotePlayerController finds no other player.
            var remote = GetRemotePlayerController();
            // The pawn is resolved by PawnNetID through spawned, like the controllers.
            return remote ? NetworkIdentity.spawned[remote.PawnNetID].gameObject : null;
        }

        private void Awake()
        {
            // The existing instance's GameObject is destroyed, so the newest PlayerManager becomes
            // I.
            if(I)
                Destroy(I.gameObject);
            I = this;
        }
    }
}
