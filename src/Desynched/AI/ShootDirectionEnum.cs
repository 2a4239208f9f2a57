/*
 * Four shooting directions, listed clockwise starting from up.
 */
using UnityEngine;

namespace Desynched.AI {
	public enum ShootDirectionEnum { UP, RIGHT, DOWN, LEFT };
}
