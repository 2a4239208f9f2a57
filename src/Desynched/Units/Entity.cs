/*
 * Gives an entity an owner, returning itself when none is set or the assigned one is destroyed.
 */
using UnityEngine;

namespace Desynched.Units
{
    public class Entity : MonoBehaviour
    {
        private Entity _owner;

        public Entity Owner
        {
            get => _owner ? _owner : this;
            set => _owner = value;
        }
    }
}
