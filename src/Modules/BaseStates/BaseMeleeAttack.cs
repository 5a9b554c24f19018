using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace SybilMod.Modules.BaseStates
{
    /// <summary>
    /// A swing of a stepped melee skill. Subclasses set the fields below before base.OnEnter,
    /// which builds the OverlapAttack on the hitbox group from them and the body's damage. The
    /// attack fires on every tick from the start time to the end time, and the state returns to
    /// the main state at duration.
    /// </summary>
    public abstract class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        // Handed in by the stepped skill def: 0 for the first swing of the combo.
        public int swingIndex;

        protected string hitboxGroupName = "SwordGroup";
        protected float damageCoefficient = 2f;
        protected float procCoefficient = 1f;

        protected float baseDuration = 1f;
        // The attack window, as fractions of duration.
        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;

        protected string playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        // Base duration over attack speed, set in OnEnter.
        protected float duration;
        private bool hasFired;
        private OverlapAttack attack;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;

            StartAimMode(0.5f + duration, false);
            PlayAttackAnimation();

            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound
            };
        }

        protected abstract void PlayAttackAnimation();

        protected abstract void PlaySwingEffect();

        // Called on the tick that the attack first hits something.
        protected virtual void OnHitEnemyAuthority()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (fixedAge >= duration * attackStartPercentTime && fixedAge < duration * attackEndPercentTime)
            {
                // The swing effect plays once, on the first tick of the window.
                if (!hasFired)
                {
                    hasFired = true;
                    PlaySwingEffect();
                }

                if (isAuthority && attack.Fire())
                {
                    OnHitEnemyAuthority();
                }
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public void SetStep(int i)
        {
            swingIndex = i;
        }
    }
}
