/*
 * Routes the press: the authority sends a grounded body into Slide and any other body into
 * Sunsetter.
 */
using EntityStates;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    // On the ground this slides; in the air it plunges.
    public class SlideOrPlunge : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (!base.isAuthority) return;
            // A missing character motor counts as airborne and leads to Sunsetter.
            if (base.characterMotor && base.characterMotor.isGrounded)
            {
                this.outer.SetNextState(new Slide());
                return;
            }
            this.outer.SetNextState(new Sunsetter());
        }

        public override InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
    }
}
