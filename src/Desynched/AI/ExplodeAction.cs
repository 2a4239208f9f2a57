/*
 * Fires a ring of damaging projectiles around the pawn when Explode is called, while Act does
 * nothing. Explode works out one direction per projectile and hands each one to the server spawn
 * path, directly on the server and through the command otherwise. Each projectile gets the pawn's
 * time mode and the configured damage, is spawned on the network, and is tied to a time action
 * that erases it.
 */
using Desynched.AI;
using Desynched.Health;
using Desynched.Player;
using UnityEngine;
using Mirror;
using Desynched.Projectiles;
using System;
using Desynched.Time;
using Desynched.Network;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Actions/Explode")]
    public class ExplodeAction : Action
    {
        public override void Act(StateController controller, float deltaTime)
        {

        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        /// <summary>
        /// Not called from Act. It must be invoked explicitly, and on the server it marks the AI as exploded.
        /// </summary>
        public void Explode(StateController controller)
        {
            // Example: a count of 4 gives a 90° step, so projectiles leave at 0°, 90°, 180° and
            // 270°. With a count of 0 the step is infinite, but the loop runs no times.
            float angleStep = 360f / controller.enemyStats.explodeProjectileCount;
            float angle = 0f;

            for (int i = 0; i <= controller.enemyStats.explodeProjectileCount - 1; i++)
            {
                // Sine feeds x and cosine feeds y, so angle 0 points along +y and larger angles
                // turn clockwise. The radius only places a point on the circle; normalising
                // removes it, so speed alone sets the velocity's length.
                float projectileDirXPosition = controller.Pawn.transform.position.x + Mathf.Sin((angle * Mathf.PI) / 180) * controller.enemyStats.explodeRadius;
                float projectileDirYPosition = controller.Pawn.transform.position.y + Mathf.Cos((angle * Mathf.PI) / 180) * controller.enemyStats.explodeRadius;

                Vector2 projectileVector = new Vector2(projectileDirXPosition, projectileDirYPosition);
                Vector2 projectileMoveDirection = (projectileVector - (Vector2)controller.Pawn.transform.position).normalized * controller.enemyStats.explodeProjectileSpeed;


                if (controller.Pawn.isServer)
                {
                    ServerHandleProjectileSpawn(controller.Pawn.transform.position, projectileMoveDirection, controller);
                }
                else
                {
                    CmdServerHandleProjectileSpawn(controller.Pawn.transform.position, projectileMoveDirection, controller);
                }

                angle += angleStep;
            }
            // Only the server spawns the projectiles: a command on this asset never reaches it.
            controller.aiBase.exploded = controller.Pawn.isServer;
        }

        [Server]
        void ServerHandleProjectileSpawn(Vector2 pos, Vector2 dir, StateController controller)
        {
            DebugProjectile projectile = ServerSpawnProjectile(pos, dir, controller);

            // The lambda keeps this projectile, so when the pawn's time object runs the registered
            // action, that same projectile is erased.
            var timeAction = new TimeAction(
                            (TimeActionArgs args) =>
                            {
                                projectile.EraseExistence();
                            });
            controller.PawnTimeObject.TryRegisterTimeAction(timeAction);
        }

        [Server]
        DebugProjectile ServerSpawnProjectile(Vector2 pos, Vector2 direction, StateController controller)
        {
            DebugProjectile projectile = DebugProjectile.Create(pos, direction, controller.Pawn.gameObject, new StatusEffect() { Damage = controller.enemyStats.explodeProjectileDamage }, controller.Pawn.GetTimeMode());
            NetworkServer.Spawn(projectile.gameObject);
            return projectile;
        }

        // ######### Commands #########

        [Command]
        void CmdServerHandleProjectileSpawn(Vector2 pos, Vector2 direction, StateController controller)
        {
            ServerHandleProjectileSpawn(pos, direction, controller);
        }

    }
}
