// Stand-in for the game's entity states: the state machine that runs one state at a time, and
// the base states with the members skill states use.
using System;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        public EntityState state { get; private set; }
        private EntityState nextState;

        private void Start()
        {
            if (state == null && initialStateType.stateType != null)
            {
                SetState(initialStateType.Instantiate());
            }
        }

        // What a skill has to reach to interrupt the running state, or the one already next.
        internal InterruptPriority pendingPriority => (nextState ?? state)?.GetMinimumInterruptPriority() ?? InterruptPriority.Any;

        public void SetNextState(EntityState newNextState)
        {
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            SetNextState(mainStateType.Instantiate());
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                SetState(nextState);
            }
            state?.FixedUpdate();
        }

        private void Update()
        {
            if (nextState != null)
            {
                SetState(nextState);
            }
            state?.Update();
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            return gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);
        }
    }
}

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill
    }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public Type stateType;

        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        internal EntityState Instantiate()
        {
            return (EntityState)Activator.CreateInstance(stateType);
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected SkillLocator skillLocator => outer.GetComponent<SkillLocator>();

        // This stand-in runs as the host, with authority over every body.
        protected bool isAuthority => true;

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        protected T GetComponent<T>() where T : Component
        {
            return outer.GetComponent<T>();
        }

        protected Animator GetModelAnimator()
        {
            ModelLocator locator = GetComponent<ModelLocator>();
            return locator && locator.modelTransform ? locator.modelTransform.GetComponent<Animator>() : null;
        }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.Play(animationStateName, animator.GetLayerIndex(layerName));
            }
        }

        /// <summary>
        /// In this stub, duration is ignored and the playback rate parameter stays at 1. In the
        /// game, the rate is set so that the clip lasts duration.
        /// </summary>
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.SetFloat(playbackRateParam, 1f);
                animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, animator.GetLayerIndex(layerName));
            }
        }
    }

    public class Idle : EntityState
    {
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f;
        protected float damageStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
            }
        }

        public Ray GetAimRay()
        {
            return inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        }

        public TeamIndex GetTeam()
        {
            TeamComponent team = GetComponent<TeamComponent>();
            return team ? team.teamIndex : TeamIndex.None;
        }

        public bool RollCrit()
        {
            return characterBody && Util.CheckRoll(characterBody.crit);
        }

        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            ModelLocator locator = GetComponent<ModelLocator>();
            return locator && locator.modelTransform
                ? locator.modelTransform.GetComponents<HitBoxGroup>().FirstOrDefault(g => g.groupName == groupName)
                : null;
        }

        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
        }
    }

    public class BaseSkillState : BaseState
    {
    }

    // The body's main state: move, aim and sprint input to the motor and the direction, the
    // jump, and the skills from their buttons.
    public class GenericCharacterMain : BaseState
    {
        protected bool jumpInputReceived;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!inputBank)
            {
                return;
            }
            Vector3 move = inputBank.moveVector;
            jumpInputReceived = inputBank.jump.justPressed;
            if (characterMotor)
            {
                characterMotor.moveDirection = move;
            }
            if (characterDirection && new Vector3(move.x, 0f, move.z).sqrMagnitude > 0.01f)
            {
                characterDirection.forward = new Vector3(move.x, 0f, move.z).normalized;
            }
            if (characterBody)
            {
                characterBody.isSprinting = inputBank.sprint.down;
            }
            ProcessJump();
            if (skillLocator)
            {
                UseSkill(skillLocator.primary, inputBank.skill1);
                UseSkill(skillLocator.secondary, inputBank.skill2);
                UseSkill(skillLocator.utility, inputBank.skill3);
                UseSkill(skillLocator.special, inputBank.skill4);
            }
        }

        // A skill that must be pressed goes on a fresh press only; others while held.
        private static void UseSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && skill.skillDef && (skill.skillDef.mustKeyPress ? button.justPressed : button.down))
            {
                skill.ExecuteIfReady();
            }
        }

        // Up at the jump power, one jump used; none past the body's jump count.
        public virtual void ProcessJump()
        {
            if (jumpInputReceived && characterBody && characterMotor && characterMotor.jumpCount < characterBody.maxJumpCount)
            {
                characterMotor.Motor.ForceUnground();
                characterMotor.velocity.y = characterBody.jumpPower;
                characterMotor.jumpCount++;
            }
        }
    }

    // The body's first state in a run; it hands over to the main state.
    public class SpawnTeleporterState : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            outer.SetNextStateToMain();
        }
    }
}
