/*
 * Chooses, on the authority, between Slide when she is grounded and Sunsetter otherwise. The
 * hand-off happens within OnEnter, and other instances wait for the authority's chosen state to
 * reach them.
 */
using EntityStates;

namespace SybilMod.Survivors.Sybil.SkillStates
{
    // Slides on the ground, plunges in the air.
    public class SlideOrPlunge : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();

            if (!isAuthority)
            {
                return;
            }

            if (characterMotor && characterMotor.isGrounded)
            {
                outer.SetNextState(new Slide());
            }
            else
            {
                outer.SetNextState(new Sunsetter());
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
