// Stand-in for the game's body parts: the body with its stats and buffs, teams, layers, the
// model and its locators, hit and hurt boxes, camera parameters, direction, input, and the AI
// master's parts.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.CharacterAI;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2
    }

    public struct TeamMask
    {
        private int mask;

        public bool HasTeam(TeamIndex team) => team >= 0 && (mask & (1 << (int)team)) != 0;

        // Every team but the given one.
        public static TeamMask GetEnemyTeams(TeamIndex team)
        {
            return new TeamMask { mask = ~(team >= 0 ? 1 << (int)team : 0) };
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 12 };
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags
        {
            None = 0,
            IgnoreFallDamage = 1
        }

        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public BodyFlags bodyFlags;

        public float baseMaxHealth = 110f;
        public float baseRegen = 1f;
        public float baseArmor;
        public float baseMoveSpeed = 7f;
        public float baseJumpPower = 15f;
        public int baseJumpCount = 1;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public float sprintingSpeedMultiplier = 1.45f;

        public float maxHealth { get; private set; }
        public float moveSpeed { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }

        public bool isPlayerControlled;
        public bool isSprinting;

        public CharacterMotor characterMotor { get; private set; }
        public CharacterDirection characterDirection { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public HealthComponent healthComponent { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public ModelLocator modelLocator { get; private set; }

        private int[] buffs = new int[0];
        private readonly List<(BuffIndex buff, float timeLeft)> timedBuffs = new List<(BuffIndex, float)>();

        // This stand-in runs as the host, with authority over every body.
        public bool hasEffectiveAuthority => true;

        private CapsuleCollider capsule => GetComponent<CapsuleCollider>();
        public float radius => capsule ? capsule.radius : 1f;
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position - Vector3.up * (capsule ? capsule.height * 0.5f : 1f);

        private void Awake()
        {
            characterMotor = GetComponent<CharacterMotor>();
            characterDirection = GetComponent<CharacterDirection>();
            inputBank = GetComponent<InputBankTest>();
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            skillLocator = GetComponent<SkillLocator>();
            modelLocator = GetComponent<ModelLocator>();
            RecalculateStats();
        }

        // Stats from the base stats; sprinting multiplies the move speed.
        public void RecalculateStats()
        {
            // Unlike RoR2, level, items and buffs play no part in the stats here, so a buff never
            // changes a stat.
            maxHealth = baseMaxHealth;
            moveSpeed = baseMoveSpeed * (isSprinting ? sprintingSpeedMultiplier : 1f);
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
            damage = baseDamage;
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
        }

        public int GetBuffCount(BuffIndex buffIndex)
        {
            return buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;
        }

        public int GetBuffCount(BuffDef buffDef)
        {
            return buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        }

        public bool HasBuff(BuffDef buffDef)
        {
            return GetBuffCount(buffDef) > 0;
        }

        public void SetBuffCount(BuffIndex buffIndex, int count)
        {
            if (buffIndex < 0)
            {
                return;
            }
            if ((int)buffIndex >= buffs.Length)
            {
                Array.Resize(ref buffs, Math.Max((int)buffIndex + 1, Catalogs.buffDefs.Count));
            }
            BuffDef def = Catalogs.GetBuffDef(buffIndex);
            buffs[(int)buffIndex] = def && !def.canStack ? Math.Min(count, 1) : count;
        }

        // One more stack that leaves after the duration.
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            // RoR2 refreshes the running timer of a buff that cannot stack. This stub adds a new
            // timer on every call, so for such a buff the first timer to run out sets the count to
            // 0 while the later timers remain.
            SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef) + 1);
            timedBuffs.Add((buffDef.buffIndex, duration));
        }

        private void FixedUpdate()
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                (BuffIndex buff, float timeLeft) = timedBuffs[i];
                timeLeft -= Time.fixedDeltaTime;
                if (timeLeft <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    SetBuffCount(buff, GetBuffCount(buff) - 1);
                }
                else
                {
                    timedBuffs[i] = (buff, timeLeft);
                }
            }
            RecalculateStats();
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public Transform FindChild(string childName)
        {
            return transformPairs.FirstOrDefault(p => p.name == childName).transform;
        }
    }

    // A box: the unit cube in its transform's space.
    public class HitBox : MonoBehaviour
    {
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public Vector3 idealLocalCameraPos;
        public float pivotVerticalOffset;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }

    // The body's facing; the model base turns to it.
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
        public Transform targetTransform;

        private void LateUpdate()
        {
            if (targetTransform)
            {
                // RoR2 turns toward forward at a limited turn speed. This stub sets the rotation
                // at once.
                targetTransform.rotation = Util.QuaternionSafeLookRotation(new Vector3(forward.x, 0f, forward.z));
            }
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            private bool wasDown;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;

        public Vector3 aimOrigin => transform.position;

        // Each button is held as it is until it is pushed again, so a press is just pressed
        // for one step.
        private void LateUpdate()
        {
            skill1.PushState(skill1.down);
            skill2.PushState(skill2.down);
            skill3.PushState(skill3.down);
            skill4.PushState(skill4.down);
            jump.PushState(jump.down);
            sprint.PushState(sprint.down);
        }

        public Ray GetAimRay()
        {
            return new Ray(aimOrigin, aimDirection);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
    }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        public float aimVectorDampTime;
        public float aimVectorMaxSpeed;
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType
        {
            CurrentEnemy
        }

        public enum AimType
        {
            AtMoveTarget
        }

        public enum ButtonPressType
        {
            Hold
        }

        public enum MovementType
        {
            ChaseMoveTarget,
            StrafeMovetarget,
            FleeMoveTarget
        }

        public string customName;
        public SkillSlot skillSlot;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public TargetType moveTargetType;
        public AimType aimType;
        public ButtonPressType buttonPressType;
        public MovementType movementType;
        public float moveInputScale = 1f;
        public bool requireSkillReady;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        public bool activationRequiresAimConfirmation;
        public bool shouldSprint;
    }
}
