/*
 * A network behaviour holding a pawn, its time object and the pawn's network ID; Mirror syncs the
 * ID from server to clients.
 */
using Desynched.Time;
using Desynched.Units;
using Mirror;

namespace Desynched.Controller
{
    public class PawnController : NetworkBehaviour
    {
        [ReadOnly]
        public Pawn Pawn;

        [ReadOnly]
        public ITimeObject PawnTimeObject;

        [ReadOnly, SyncVar] public uint PawnNetID;
    }
}
