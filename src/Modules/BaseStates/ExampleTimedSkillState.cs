/*
 * Two template skill states derive from BaseTimedSkillState, supplying fixed timing values and
 * leaving every cast hook empty, so any behavior they show comes from the base class.
 */
using SybilMod.Survivors.Sybil;
using EntityStates;
using RoR2;
using UnityEngine;

namespace SybilMod.Modules.BaseStates
{
    public class ExampleTimedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;

        public override float TimedBaseCastStartPercentTime => 0.2f;

        public override float TimedBaseCastEndPercentTime => 0.9f;

        protected override void OnCastEnter()
        {
        }
        protected override void OnCastFixedUpdate()
        {
        }
        protected override void OnCastExit()
        {
        }
    }
    /// <summary>
    /// Overrides only the duration and cast start, so the cast end time and the update and exit
    /// hooks fall back to whatever BaseTimedSkillState defines.
    /// </summary>
    public class ExampleDelayedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;

        public override float TimedBaseCastStartPercentTime => 0.2f;

        protected override void OnCastEnter()
        {
        }
    }
}
