/*
 * Declares an empty PropertyAttribute subclass that fields can be tagged with.
 */
using UnityEngine;

namespace Desynched
{
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
