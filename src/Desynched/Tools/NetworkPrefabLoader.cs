/*
 * Loads every asset under a Resources folder named NetworkPrefabs as untyped Unity objects.
 */
using UnityEngine;


//Mirror
using Mirror;
using Object = UnityEngine.Object;

namespace Desynched.Tools
{
    public class NetworkPrefabLoader : MonoBehaviour
    {
        public static Object[] GetAllNetworkPrefabs()
        {
            return Resources.LoadAll("NetworkPrefabs");
        }
    }
}
