/*
 * Throws her weapon as a projectile, or refunds the skill charge if the weapon is already out. The
 * state's duration shrinks with attack speed. The authority fires the projectile, while every
 * instance plays the animation and sound, and the state ends once the duration has passed.
 */
using SybilMod.Survivors.Sybil.Components;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class ThrowWeapon : BaseSkillState
    {
        private float duration = 0.45f;

        public override void OnEnter()
        {
            base.OnEnter();

            SybilMovement movement = GetComponent<SybilMovement>();
            if (movement && movement.WeaponOut)
            {
                // Nothing to throw while the weapon is out. Return the charge.
                if (isAuthority && skillLocator && skillLocator.secondary)
                {
                    // Gives back the stock spent to enter this state; only the authority refunds
                    // it.
                    skillLocator.secondary.AddOneStock();
                }
                // A zero duration makes FixedUpdate leave on its first tick.
                duration = 0f;
                return;
            }

            // For example, 0.45 seconds at attack speed 1.5 becomes 0.3.
            duration /= attackSpeedStat;

            if (movement)
            {
                movement.throwPending = 0.6f;
            }

            PlayCrossfade("FullBody, Override", "SoulCutter", "ThrowBomb.playbackRate", duration * 1.6f, 0.05f);
            Util.PlaySound("Play_Sybil_SoulCutter", gameObject);

            StartAimMode(1f, false);
            if (isAuthority)
            {
                Ray aim = GetAimRay();

                FireProjectileInfo info = new FireProjectileInfo
                {
                    projectilePrefab = SybilAssets.weaponThrownPrefab,
                    position = aim.origin + aim.direction * 0.5f,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject,
                    damage = damageStat * SybilStaticValues.throwDamageCoefficient,
                    force = 800.0f,
                    crit = RollCrit(),
                    damageTypeOverride = DamageTypeCombo.GenericSecondary
                };
                // Only the authority calls this, so exactly one weapon is thrown per use.
                ProjectileManager.instance.FireProjectile(info);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
