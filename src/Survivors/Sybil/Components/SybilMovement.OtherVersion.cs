/*
 * Drives the character's aerial movement on the authority side: it carries horizontal momentum
 * after kicks and jumps, runs wall rides and wall kicks, and resets state on landing. It also
 * hides the held weapon, draws a charge bar on screen and tracks power charge on the server
 * through buff counts. FixedUpdate ticks the timers on every instance. Only with authority does it
 * go on to detect the thrown weapon's return and the landing, run UpdateWallRide, and run
 * UpdateCarry only while no ride is active, so a ride overrides carried momentum. Carry,
 * StopCarry, WallKick and EndWallRide are public, and WallKick itself ends any ride and starts a
 * carry. The weapon counts as out while throwPending is positive or a SybilWeaponProjectile owned
 * by this object exists.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.Components
{
    public class SybilMovement : MonoBehaviour
    {
        public CharacterBody body;
        public CharacterMotor motor;
        public InputBankTest inputBank;
        private Animator animator;
        private Transform weaponBone;

        /// <summary>
        /// State names checked on the full-body override layer at landing; only these are faded
        /// out, so other full-body animations keep playing after touching ground.
        /// </summary>
        private static readonly string[] airStates =
        {
            "AirKick", "BackFlip", "Bunnyhop", "DropKick", "HighJump", "LongJump",
            "WallKick", "WallRideLeft", "WallRideRight", "AirSwing1", "AirSwing2", "Bounce",
            "WeaponCatch"
        };

        /// <summary>
        /// Horizontal speed imposed while carrying; zero or less means no carry is active, and
        /// UpdateCarry decays it toward body.moveSpeed.
        /// </summary>
        public float carrySpeed;
        private Vector3 carryDirection;
        private bool longJumpGravity;
        /// <summary>
        /// Time spent grounded during a carry; a carry survives ground contact of up to 0.25 s.
        /// </summary>
        private float landedTimer;
        /// <summary>
        /// Motor air control read in Start and restored whenever a carry ends or is started with no
        /// speed.
        /// </summary>
        private float defaultAirControl;
        public float highJumpTimer;

        public bool wallRiding;
        private float wallRideTimer;
        private Vector3 wallNormal;
        private Vector3 wallTangent;
        /// <summary>
        /// Both reset on landing: backflipReady becomes true and the ride budget returns to 6.
        /// </summary>
        public bool backflipReady = true;
        public int wallRidesLeft = 6;
        /// <summary>
        /// Grounded state from the previous authority tick, used to detect the landing edge.
        /// </summary>
        private bool wasGrounded;
        private float weaponTimer;
        /// <summary>
        /// Server-side charge kept between 0 and 24; every 8 points is one power level, so there
        /// are at most 3 levels.
        /// </summary>
        private float powerCharge;
        public float throwPending;
        /// <summary>
        /// WeaponOut from the previous authority tick, used to detect the weapon's return.
        /// </summary>
        private bool hadWeaponOut;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            inputBank = GetComponent<InputBankTest>();
        }

        private void Start()
        {
            // Read once; StopCarry later writes this value back over any other change made to the
            // motor's air control.
            defaultAirControl = motor ? motor.airControl : 0.25f;

            ModelLocator model = GetComponent<ModelLocator>();
            if (model && model.modelTransform)
            {
                animator = model.modelTransform.GetComponent<Animator>();
                // Searches inactive children too and keeps the first transform named handSlot_R,
                // which LateUpdate scales to hide the held weapon.
                foreach (Transform child in model.modelTransform.GetComponentsInChildren<Transform>(true))
                {
                    if (child.name == "handSlot_R")
                    {
                        weaponBone = child;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True from the moment throwPending is set positive, even before any projectile is
        /// registered.
        /// </summary>
        public bool WeaponOut => throwPending > 0f || SybilWeaponProjectile.HasOut(gameObject);

        public bool HasAuthority => body && body.hasEffectiveAuthority;

        /// <summary>
        /// Cross-fades over 0.06 s on the full-body override layer and does nothing without an
        /// animator or that layer; a positive duration only sets the ShootGun.playbackRate
        /// parameter to 1.
        /// </summary>
        public void PlayAnimation(string state, float duration = 0f)
        {
            if (!animator)
            {
                return;
            }
            int layer = animator.GetLayerIndex("FullBody, Override");
            if (layer < 0)
            {
                return;
            }
            if (duration > 0f)
            {
                animator.SetFloat("ShootGun.playbackRate", 1f);
            }
            animator.CrossFadeInFixedTime(state, 0.06f, layer);
        }

        public void StopFullBodyAnimation()
        {
            PlayAnimation("BufferEmpty");
        }

        /// <summary>
        /// Extends weaponTimer but never shortens it: with 0.3 s left, ShowWeapon(0.5f) sets 0.5
        /// while ShowWeapon(0.2f) keeps 0.3.
        /// </summary>
        public void ShowWeapon(float duration)
        {
            weaponTimer = Mathf.Max(weaponTimer, duration);
        }

        /// <summary>
        /// Keeps only the horizontal part of velocity: (3, 15, 4) gives carrySpeed 5 and direction
        /// (0.6, 0, 0.8), and below 0.01 the direction falls back to the transform's forward.
        /// Resetting the landed timer gives a carry started on the ground its full 0.25 s grace.
        /// </summary>
        public void Carry(Vector3 velocity, bool lowGravity)
        {
            velocity.y = 0f;
            carrySpeed = velocity.magnitude;
            carryDirection = carrySpeed > 0.01f ? velocity / carrySpeed : transform.forward;
            longJumpGravity = lowGravity;
            landedTimer = 0f;
            if (motor)
            {
                // Air control is zeroed while carrying, because the motor's own steering would
                // fight the horizontal velocity written each tick.
                // A carry of no speed keeps the default.
                motor.airControl = carrySpeed > 0f ? 0f : defaultAirControl;
            }
        }

        public void StopCarry()
        {
            carrySpeed = 0f;
            longJumpGravity = false;
            if (motor)
            {
                motor.airControl = defaultAirControl;
            }
        }

        /// <summary>
        /// Each airborne tick replaces the motor's horizontal velocity with carryDirection times
        /// carrySpeed. Vertical velocity is left to the motor, except for the long-jump assist.
        /// </summary>
        private void UpdateCarry(float dt)
        {
            if (carrySpeed <= 0f)
            {
                return;
            }
            float baseSpeed = body.moveSpeed;
            if (motor.isGrounded)
            {
                // Landing ends the carry only after 0.25 s of continuous ground contact; any
                // airborne tick resets the count.
                landedTimer += dt;
                if (landedTimer > 0.25f)
                {
                    StopCarry();
                }
                return;
            }
            landedTimer = 0f;
            Vector3 input = inputBank ? inputBank.moveVector : Vector3.zero;
            input.y = 0f;
            if (input.sqrMagnitude > 0.01f)
            {
                // Steers toward stick input at up to 4 radians per second, and the zero magnitude
                // delta keeps the direction a unit vector.
                carryDirection = Vector3.RotateTowards(carryDirection, input.normalized, 4f * dt, 0f);
            }
            // Speed loses 1.5 per second but never drops below the body's move speed; a carry at
            // 12 with moveSpeed 7 takes about 3.3 s to come within 0.05 of 7 and end.
            carrySpeed = Mathf.Max(baseSpeed, carrySpeed - 1.5f * dt);
            Vector3 velocity = motor.velocity;
            Vector3 carried = carryDirection * carrySpeed;
            velocity.x = carried.x;
            velocity.z = carried.z;
            // While falling with low gravity on, 20 percent of gravity's pull is added back each
            // second, which slows the descent; rising is untouched.
            if (longJumpGravity && velocity.y < 0f)
            {
                velocity.y += -Physics.gravity.y * 0.2f * dt;
            }
            motor.velocity = velocity;
            // Ending here restores air control once the carried speed is no faster than normal
            // running.
            if (carrySpeed <= baseSpeed + 0.05f)
            {
                StopCarry();
            }
        }

        /// <summary>
        /// Casts five horizontal rays from the body's core, reaching body radius plus reach: along
        /// the travel direction, to both sides and along the two forward diagonals. Only
        /// near-vertical surfaces count (normal y below 0.4 in magnitude), and the closest one
        /// supplies normal. When the body is almost still, its facing stands in for velocity.
        /// </summary>
        public bool FindWall(out Vector3 normal, float reach)
        {
            normal = Vector3.zero;
            Vector3 origin = body.corePosition;
            Vector3 forward = motor.velocity;
            forward.y = 0f;
            if (forward.sqrMagnitude < 0.01f)
            {
                forward = body.characterDirection ? body.characterDirection.forward : transform.forward;
            }
            forward.Normalize();
            Vector3 left = Vector3.Cross(Vector3.up, forward);
            Vector3[] probes =
            {
                forward, left, -left, (forward + left).normalized, (forward - left).normalized
            };
            float best = float.MaxValue;
            foreach (Vector3 probe in probes)
            {
                if (Physics.Raycast(origin, probe, out RaycastHit sideHit, body.radius + reach, LayerIndex.world.mask,
                    QueryTriggerInteraction.Ignore))
                {
                    if (Mathf.Abs(sideHit.normal.y) < 0.4f && sideHit.distance < best)
                    {
                        best = sideHit.distance;
                        normal = sideHit.normal;
                    }
                }
            }
            // best stays at float.MaxValue only when no ray hit a wall.
            return best < float.MaxValue;
        }

        /// <summary>
        /// The horizontal aim is mirrored off the wall and pushed further outward if it points less
        /// than 0.3 away from it. Its size depends on how straight into the wall the aim was:
        /// aiming head-on (sharpness 1) gives 18 up and 7.2 out, and aiming along the wall
        /// (sharpness 0) gives 15 up and 12 out. The weapon kick also calls this, with the normal
        /// set opposite to the kick direction.
        /// </summary>
        public void WallKick(Vector3 normal)
        {
            EndWallRide();
            Vector3 input = inputBank ? inputBank.aimDirection : transform.forward;
            input.y = 0f;
            if (input.sqrMagnitude < 0.01f)
            {
                // With no horizontal aim, an aim straight into the wall is assumed, which reflects
                // straight back out.
                input = -normal;
            }
            input.Normalize();
            Vector3 dir = Vector3.Reflect(input, normal);
            dir.y = 0f;
            if (Vector3.Dot(dir, normal) < 0.3f)
            {
                dir = (dir + normal).normalized;
            }
            float sharpness = Mathf.Abs(Vector3.Dot(input, normal));
            float upward = Mathf.Lerp(15f, 18f, sharpness);
            float outward = Mathf.Lerp(12f, 7.2f, sharpness);
            Vector3 velocity = dir.normalized * outward;
            velocity.y = upward;
            // Forces the motor off the ground for 0.1 s so ground probing does not hold the
            // character down against the upward launch.
            motor.Motor.ForceUnground(0.1f);
            motor.velocity = velocity;
            // The carry keeps the outward speed after the kick instead of letting air control
            // steer it away.
            Carry(velocity, false);
            if (body.characterDirection)
            {
                body.characterDirection.forward = dir;
            }
            PlayAnimation("WallKick", 0.5f);
            Util.PlaySound("Play_Sybil_WallKick", gameObject);
        }

        /// <summary>
        /// Either sustains an active ride or tries to start one; touching ground ends a ride.
        /// </summary>
        private void UpdateWallRide(float dt)
        {
            if (motor.isGrounded)
            {
                if (wallRiding)
                {
                    EndWallRide();
                }
                return;
            }
            if (wallRiding)
            {
                wallRideTimer -= dt;
                // The ride continues only while a ray back into the wall, of body radius plus 0.9,
                // still hits; losing the wall or running out the 0.8 s timer ends it.
                bool hugging = Physics.Raycast(body.corePosition, -wallNormal, out RaycastHit hug, body.radius + 0.9f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                if (wallRideTimer <= 0f || !hugging)
                {
                    EndWallRide();
                    return;
                }
                wallNormal = hug.normal;
                // Re-projecting the tangent onto the fresh normal lets the ride follow curved
                // walls while staying horizontal.
                wallTangent = Vector3.ProjectOnPlane(wallTangent, wallNormal);
                wallTangent.y = 0f;
                wallTangent.Normalize();
                // Speed is 12 along the wall plus 2 into it to stay attached. Vertical speed goes
                // linearly from 1.5 at the start to -2 when the timer runs out; 0.4 s left gives
                // -0.25.
                Vector3 ride = wallTangent * 12f - wallNormal * 2f;
                ride.y = Mathf.Lerp(1.5f, -2f, 1f - wallRideTimer / 0.8f);
                motor.velocity = ride;
                return;
            }
            // Starting a ride needs sprint held, at least one ride left and vertical speed of 3 or
            // less. Below that, it also needs horizontal speed of at least 2 and a wall within 0.6
            // beyond the body radius.
            if (!inputBank || !inputBank.sprint.down || wallRidesLeft <= 0 || motor.velocity.y > 3f)
            {
                return;
            }
            Vector3 horizontal = motor.velocity;
            horizontal.y = 0f;
            if (horizontal.sqrMagnitude < 4f || !FindWall(out Vector3 normal, 0.6f))
            {
                return;
            }
            Vector3 tangent = Vector3.ProjectOnPlane(horizontal, normal);
            tangent.y = 0f;
            // Moving almost straight into the wall leaves too little sideways speed (under 1) to
            // ride along it.
            if (tangent.sqrMagnitude < 1f)
            {
                return;
            }
            wallRiding = true;
            wallRidesLeft--;
            wallRideTimer = 0.8f;
            wallNormal = normal;
            wallTangent = tangent.normalized;
            // Cancelling the carry restores air control, and UpdateCarry is skipped anyway while
            // the ride writes velocity itself.
            StopCarry();
            if (body.characterDirection)
            {
                body.characterDirection.forward = wallTangent;
            }
            // The sign of this cross product tells which side of the ride direction the wall lies
            // on and picks the matching mirrored animation.
            bool sideRight = Vector3.Dot(Vector3.Cross(Vector3.up, wallTangent), normal) > 0f;
            PlayAnimation(sideRight ? "WallRideLeft" : "WallRideRight");
            Util.PlaySound("Play_Sybil_WallRide", gameObject);
        }

        /// <summary>
        /// Does nothing when no ride is active, so callers such as WallKick can call it without
        /// checking; otherwise it clears the flag and returns the full-body layer to BufferEmpty.
        /// </summary>
        public void EndWallRide()
        {
            if (!wallRiding)
            {
                return;
            }
            wallRiding = false;
            StopFullBodyAnimation();
        }

        public Vector3 WallNormal => wallNormal;

        /// <summary>
        /// Fades to BufferEmpty over 0.1 s, and only when the current full-body state is one of
        /// airStates.
        /// </summary>
        private void EndAirAnimation()
        {
            if (!animator)
            {
                return;
            }
            int layer = animator.GetLayerIndex("FullBody, Override");
            if (layer < 0)
            {
                return;
            }
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(layer);
            foreach (string state in airStates)
            {
                if (info.IsName(state))
                {
                    animator.CrossFadeInFixedTime("BufferEmpty", 0.1f, layer);
                    return;
                }
            }
        }

        private void OnLanded()
        {
            EndAirAnimation();
            wallRidesLeft = 6;
            backflipReady = true;
            Util.PlaySound("Play_Sybil_Land", gameObject);
        }

        private void FixedUpdate()
        {
            // Timers tick on every instance before the authority check and are not clamped, so
            // they go below zero once expired.
            float dt = Time.fixedDeltaTime;
            highJumpTimer -= dt;
            throwPending -= dt;
            weaponTimer -= dt;

            if (!motor || !HasAuthority)
            {
                return;
            }

            bool weaponOut = WeaponOut;
            // A falling edge of WeaponOut means the thrown weapon is gone; it plays the catch
            // animation and shows the weapon for 0.5 s.
            if (hadWeaponOut && !weaponOut)
            {
                ShowWeapon(0.5f);
                PlayAnimation("WeaponCatch", 0.5f);
                Util.PlaySound("Play_Sybil_Guard", gameObject);
            }
            hadWeaponOut = weaponOut;

            // Landing is detected on the airborne-to-grounded edge, so OnLanded runs once per
            // touchdown.
            if (motor.isGrounded && !wasGrounded)
            {
                OnLanded();
            }
            wasGrounded = motor.isGrounded;
            // Wall riding runs first, so a ride started this tick already suppresses the carry.
            UpdateWallRide(dt);
            if (!wallRiding)
            {
                UpdateCarry(dt);
            }
        }

        /// <summary>
        /// Shrinks the hand slot to 0.0001 scale while the weapon is out, hiding the held copy, and
        /// sets full scale otherwise.
        /// </summary>
        private void LateUpdate()
        {
            if (!weaponBone)
            {
                return;
            }
            bool show = WeaponOut;
            weaponBone.localScale = !show ? Vector3.one : Vector3.one * 0.0001f;
        }

        /// <summary>
        /// One-pixel texture shared by all instances, created on the first repaint and tinted
        /// through GUI.color.
        /// </summary>
        private static Texture2D white;

        /// <summary>
        /// Draws only on repaint events for a player-controlled body with authority. The bar has
        /// three segments of 8 charge each, read from the charge buff count. For example, 13 charge
        /// fills the first segment fully (bright), fills the second to 5/8 (dim) and leaves the
        /// third empty.
        /// </summary>
        private void OnGUI()
        {
            if (!HasAuthority || !body.isPlayerControlled || Event.current.type != EventType.Repaint)
            {
                return;
            }
            if (!white)
            {
                white = new Texture2D(1, 1);
                white.SetPixel(0, 0, Color.white);
                white.Apply();
            }
            float charge = body.GetBuffCount(SybilAssets.chargeBuff);
            int levels = 3;

            // Layout is in 1080-pixel units scaled by screen height, so everything doubles at 2160
            // pixels tall; each segment is (300 - 12) / 3 = 96 units wide.
            float unitScale = Screen.height / 1080f;
            float width = 300f * unitScale, height = 14f * unitScale, gap = 6f * unitScale;
            float x = 122f * unitScale, y = Screen.height - 128f * unitScale;
            float barWidth = (width - gap * (levels - 1)) / levels;

            Color previous = GUI.color;
            for (int i = 0; i < levels; i++)
            {
                Rect bg = new Rect(x + i * (barWidth + gap), y, barWidth, height);
                GUI.color = new Color(0.08f, 0.05f, 0.15f, 0.85f);
                GUI.DrawTexture(bg, white);

                float fill = Mathf.Clamp01(charge / 8f - i);
                GUI.color = fill >= 1f ? new Color(0.78f, 0.6f, 1f) : new Color(0.5f, 0.38f, 0.75f);
                // The 2-pixel inset leaves a border of the background color around the fill.
                GUI.DrawTexture(new Rect(bg.x + 2, bg.y + 2, (bg.width - 4) * fill, bg.height - 4), white);
            }
            GUI.color = previous;
        }

        /// <summary>
        /// Read from the power buff count, so it reflects whatever the server last set.
        /// </summary>
        public int PowerLevel => body ? body.GetBuffCount(SybilAssets.powerBuff) : 0;

        /// <summary>
        /// Charge caps at 24, the charge buff mirrors whole charge points, and the power buff is
        /// rewritten only when the level changes. For example, charge 7.5 plus 1 gives 8.5: the
        /// charge buff becomes 8, the level becomes 1, and the power-up sound plays.
        /// </summary>
        [Server]
        public void AddPower(float amount)
        {
            int before = PowerLevel;
            powerCharge = Mathf.Min(powerCharge + amount, 24f);
            int level = Mathf.FloorToInt(powerCharge / 8f);
            body.SetBuffCount(SybilAssets.chargeBuff.buffIndex, Mathf.FloorToInt(powerCharge));
            if (level != before)
            {
                body.SetBuffCount(SybilAssets.powerBuff.buffIndex, level);
                if (level > before)
                {
                    Util.PlaySound("Play_Sybil_PowerUp", gameObject);
                }
            }
        }

        /// <summary>
        /// Spends at most the levels currently held and returns how many were spent; charge beyond
        /// the spent levels remains. For example, charge 19 with 3 requested holds only 2 levels,
        /// so 2 are spent, leaving charge 3 and level 0.
        /// </summary>
        [Server]
        public int SpendPower(int levels)
        {
            int spent = Mathf.Min(levels, PowerLevel);
            powerCharge = Mathf.Max(0f, powerCharge - spent * 8f);
            body.SetBuffCount(SybilAssets.powerBuff.buffIndex, Mathf.FloorToInt(powerCharge / 8f));
            body.SetBuffCount(SybilAssets.chargeBuff.buffIndex, Mathf.FloorToInt(powerCharge));
            return spent;
        }
    }
}
