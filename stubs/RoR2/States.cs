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
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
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
        public GenericSkill activatorSkillSlot;
    }

    public class GenericCharacterMain : BaseState
    {
        protected bool jumpInputReceived;

        public virtual void ProcessJump()
        {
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
