/*
 * Throws the weapon as a projectile along the aim ray, but only when SybilMovement reports it is
 * not already out. Otherwise the spent stock is given back and the state ends on its first
 * authority tick. The state lasts 0.45 seconds divided by attack speed.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using SybilMod.Survivors.Sybil.Components;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    public class ThrowWeapon : BaseSkillState
    {
        private float duration = 0.45f;

        public override void OnEnter()
        {
            base.OnEnter();

            SybilMovement sm = base.GetComponent<SybilMovement>();
            if (sm && sm.WeaponOut)
            {
                // Already thrown - refund the stock and do nothing.
                if (base.isAuthority && base.skillLocator && base.skillLocator.secondary)
                    base.skillLocator.secondary.AddOneStock();
                this.duration = 0f;
                return;
            }

            // Attack speed 1.5 turns 0.45 into 0.3; the animation below is timed to 1.6 times
            // this, so the throw pose outlasts the state.
            duration /= attackSpeedStat;

            if (sm) sm.throwPending = 0.6f;
            base.PlayCrossfade("FullBody, Override", "SoulCutter", "ThrowBomb.playbackRate", duration * 1.6f, 0.05f);
            Util.PlaySound("Play_Sybil_SoulCutter", base.gameObject);

            base.StartAimMode(1f, false);

            // Only the authority fires, so the projectile is spawned once rather than once per
            // client.
            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = SybilAssets.weaponThrownPrefab,
                    position = aimRay.origin + aimRay.direction * 0.5f,
                    rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                    owner = base.gameObject,
                    damage = damageStat * 5f,
                    force = 800f,
                    crit = base.RollCrit(),
                    damageTypeOverride = DamageTypeCombo.GenericSecondary
                });
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= this.duration) this.outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
    }
}
