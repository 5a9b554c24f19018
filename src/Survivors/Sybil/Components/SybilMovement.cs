using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.Components {
    // Owns movement, the weapon's visibility in the hand, the wall rides, and the charge meter
    // and power levels. The flight, the return and the kick of the weapon are SybilWeaponProjectile's.
    public class SybilMovement : MonoBehaviour {
        public CharacterBody body;
        public CharacterMotor motor;
        public InputBankTest inputBank;
        private Animator animator;
        /// <summary>
        /// Stays -1 when the model has no "FullBody, Override" layer, and then PlayAnimation and
        /// EndAirAnimation do nothing.
        /// </summary>
        private int fullBodyLayer = -1;
        private Transform weaponBone;

        // The carried velocity a jump leaves: which way to keep flying and how fast, bled down to
        // the body's move speed while the stick steers it.
        public float carrySpeed;
        private Vector3 carryDirection;
        private bool longJumpGravity;
        private float landedTimer;
        private float defaultAirControl;

        public float highJumpTimer;

        // The wall ride: started while sprinting through the air along a wall, found by short rays
        // against the world layer and kept going while one of them still hits the surface.
        public bool wallRiding;
        /// <summary>
        /// Each ride that starts spends one, and OnLanded puts it back to 6.
        /// </summary>
        public int wallRidesLeft = SybilStaticValues.wallRides;
        private float wallRideTimer;
        private Vector3 wallNormal;
        private Vector3 wallTangent;
        // Re-armed on landing.
        public bool backflipReady = true;
        private bool wasGrounded;

        // Covers the ticks between a throw being pressed and the weapon existing.
        public float throwPending;
        private bool hadWeaponOut;
        private bool airSwingFlip;
        private float powerCharge;
        private static Texture2D white;

        public bool WeaponOut {
            // Stays true from the throw press until the weapon is caught, even on ticks where no
            // projectile is registered yet.
            get { return throwPending > 0f || SybilWeaponProjectile.HasOut(base.gameObject); }
        }

        public bool HasAuthority {
            get { return this.body && this.body.hasEffectiveAuthority; }
        }

        public Vector3 WallNormal {
            get { return this.wallNormal; }
        }

        public int PowerLevel {
            get {
                if (!this.body) return 0;
                return this.body.GetBuffCount(SybilAssets.powerBuff);
            }
        }

        private void Awake() {
            this.body = base.GetComponent<CharacterBody>();
            this.motor = base.GetComponent<CharacterMotor>();
            this.inputBank = base.GetComponent<InputBankTest>();
        }

        private void Start() {
            // Read once here so that StopCarry can restore the motor's air control after a carry
            // has set it to zero.
            this.defaultAirControl = this.motor ? this.motor.airControl : 0.25f;
            ModelLocator model = base.GetComponent<ModelLocator>();
            if (!model || !model.modelTransform) return;
            this.animator = model.modelTransform.GetComponent<Animator>();
            if (this.animator) this.fullBodyLayer = this.animator.GetLayerIndex("FullBody, Override");
            foreach (Transform t in model.modelTransform.GetComponentsInChildren<Transform>(true)) {
                if (t.name == "handSlot_R") {
                    this.weaponBone = t;
                    break;
                }
            }
        }

        private void FixedUpdate() {
            float dt = Time.fixedDeltaTime;
            // Both timers count down on every instance before the authority check and can go
            // negative; readers only test whether they are above zero.
            this.highJumpTimer -= dt;
            this.throwPending -= dt;
            if (!this.motor || !this.HasAuthority) return;

            bool weaponOut = this.WeaponOut;
            // The catch is the tick where the weapon stops being out, so it fires once per throw.
            if (this.hadWeaponOut && !weaponOut) this.OnWeaponCaught();
            this.hadWeaponOut = weaponOut;

            // Fires only on the first grounded tick after being airborne.
            if (this.motor.isGrounded && !this.wasGrounded) this.OnLanded();
            this.wasGrounded = this.motor.isGrounded;

            // The wall ride runs first, and it sets the velocity itself, so the carry is skipped
            // while riding.
            this.UpdateWallRide(dt);
            if (!this.wallRiding) this.UpdateCarry(dt);
        }

        // Hiding the weapon in the hand while it is out, done in LateUpdate so the animation
        // does not scale it back afterwards.
        private void LateUpdate() {
            if (this.weaponBone) this.weaponBone.localScale = this.WeaponOut ? Vector3.one * 0.0001f : Vector3.one;
        }

        public void PlayAnimation(string state, float duration = 0f) {
            if (!this.animator || this.fullBodyLayer < 0) return;
            // Any positive duration only resets the playback rate to 1; the clip's length is not
            // changed by it.
            if (duration > 0f) this.animator.SetFloat("ShootGun.playbackRate", 1f);
            this.animator.CrossFadeInFixedTime(state, 0.06f, this.fullBodyLayer);
        }

        // Alternates between the two air swing clips
        public bool NextAirSwing() {
            this.airSwingFlip = !this.airSwingFlip;
            // The first call returns false, then the result alternates on every call.
            return !this.airSwingFlip;
        }

        // Called when a weapon animation ends, so that the character returns to their normal animations
        public void StopFullBodyAnimation() {
            PlayAnimation("BufferEmpty", 0f);
        }

        // An animation that only belongs in the air is faded out when the ground is touched.
        private static readonly string[] airStates = {
            "AirKick", "BackFlip", "Bunnyhop", "DropKick", "HighJump", "LongJump", "WallKick",
            "WallRideLeft", "WallRideRight", "AirSwing1", "AirSwing2", "Bounce", "WeaponCatch"
        };

        private void EndAirAnimation() {
            if (!this.animator || this.fullBodyLayer < 0) return;
            AnimatorStateInfo current = this.animator.GetCurrentAnimatorStateInfo(this.fullBodyLayer);
            foreach (string state in airStates) {
                if (current.IsName(state)) {
                    this.animator.CrossFadeInFixedTime("BufferEmpty", 0.1f, this.fullBodyLayer);
                    return;
                }
            }
        }

        // Landing re-arms the backflip and the full allowance of wall rides.
        private void OnLanded() {
            this.EndAirAnimation();
            this.wallRidesLeft = SybilStaticValues.wallRides;
            this.backflipReady = true;
            Util.PlaySound("Play_Sybil_Land", base.gameObject);
        }

        private void OnWeaponCaught() {
            PlayAnimation("WeaponCatch", 0.5f);
            Util.PlaySound("Play_Sybil_Guard", base.gameObject);
        }

        // ---------- carried velocity

        // A jump hands its horizontal speed to this, which then sets the horizontal velocity every
        // tick while gravity keeps acting on the vertical part.
        public void Carry(Vector3 velocity, bool lowGravity) {
            velocity.y = 0f;
            this.carrySpeed = velocity.magnitude;
            // Below 0.01 speed the facing is used, so the direction is never a zero or undefined
            // vector.
            this.carryDirection = this.carrySpeed > 0.01f ? velocity / this.carrySpeed : base.transform.forward;
            this.longJumpGravity = lowGravity;
            this.landedTimer = 0f;
            // With air control at zero, the motor's own air steering does not act on top of the
            // carried velocity. A carry of no speed runs no carry, so it keeps the default.
            if (this.motor) this.motor.airControl = this.carrySpeed > 0f ? 0f : this.defaultAirControl;
        }

        public void StopCarry() {
            this.carrySpeed = 0f;
            this.longJumpGravity = false;
            if (this.motor) this.motor.airControl = this.defaultAirControl;
        }

        private void UpdateCarry(float dt) {
            // A carry speed of zero means no carry is running.
            if (this.carrySpeed <= 0f) return;
            float floor = this.body.moveSpeed;

            if (this.motor.isGrounded) {
                // A short grace period on the ground before the carry ends.
                this.landedTimer += dt;
                // Leaving the ground resets the timer, so the carry only ends after 0.25 s of
                // unbroken ground contact.
                if (this.landedTimer > SybilStaticValues.bunnyhopWindow) this.StopCarry();
                return;
            }
            this.landedTimer = 0f;

            // Steer gently with the movement input.
            Vector3 strafe = this.inputBank ? this.inputBank.moveVector : Vector3.zero;
            strafe.y = 0f;
            if (strafe.sqrMagnitude > 0.01f) {
                // The speed argument is 0, so the direction stays unit length. At a 0.02 s tick it
                // turns at most 0.08 rad, about 4.6°.
                this.carryDirection = Vector3.RotateTowards(this.carryDirection, strafe.normalized, SybilStaticValues.carryTurnRate * dt, 0f);
            }

            // Speed bleeds at 1.5 per second and never drops below move speed. For example, 20
            // with a move speed of 7 takes about 8.7 s to reach the floor.
            this.carrySpeed = Mathf.Max(floor, this.carrySpeed - SybilStaticValues.carryDecay * dt);
            Vector3 velocity = this.motor.velocity;
            Vector3 horizontal = this.carryDirection * this.carrySpeed;
            velocity.x = horizontal.x;
            velocity.z = horizontal.z;

            if (this.longJumpGravity && velocity.y < 0f) {
                // While falling, a fifth of gravity's pull is given back, so a long jump falls at
                // about 80% gravity.
                velocity.y += -Physics.gravity.y * (1f - SybilStaticValues.longJumpGravityScale) * dt;
            }
            this.motor.velocity = velocity;
            // Ending here restores the air control, so normal air steering takes over once the
            // extra speed is used up.
            if (this.carrySpeed <= floor + 0.05f) this.StopCarry();
        }

        // ---------- wall ride

        // Five level rays from the body's core: along the direction of travel (or the facing when
        // standing still), to either side, and the two diagonals in front. The nearest hit on a
        // surface steep enough to count as a wall wins.
        public bool FindWall(out Vector3 normal, float reach) {
            normal = Vector3.zero;

            Vector3 flat = this.motor.velocity;
            flat.y = 0f;
            // Below 0.1 horizontal speed the facing is used instead.
            if (flat.sqrMagnitude < 0.01f) {
                flat = this.body.characterDirection ? this.body.characterDirection.forward : base.transform.forward;
            }
            flat.Normalize();

            // Side is the right-hand direction of travel.
            Vector3 side = Vector3.Cross(Vector3.up, flat);
            Vector3[] directions = { flat, side, -side, (flat + side).normalized, (flat - side).normalized };

            float best = float.MaxValue;
            foreach (Vector3 direction in directions) {
                RaycastHit hit;
                // Reach is measured from the body's surface, so the ray starts at the core and
                // adds the radius.
                if (Physics.Raycast(this.body.corePosition, direction, out hit, this.body.radius + reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                    // Only surfaces steeper than about 66° count. Floors, ceilings and gentle
                    // slopes are ignored.
                    if (Mathf.Abs(hit.normal.y) < 0.4f && hit.distance < best) {
                        best = hit.distance;
                        normal = hit.normal;
                    }
                }
            }
            // When no wall is found, the normal is left at zero.
            return best < float.MaxValue;
        }

        // The jump off a wall: the aim reflected off the surface's normal and pointed back out.
        // The more head-on the aim was, the higher and the less far the kick goes.
        public void WallKick(Vector3 normal) {
            this.EndWallRide();

            Vector3 travel = this.inputBank ? this.inputBank.aimDirection : base.transform.forward;
            travel.y = 0f;
            // When the aim is straight up or down, it falls back to aiming into the wall, so the
            // reflection points out.
            if (travel.sqrMagnitude < 0.01f) travel = -normal;
            travel.Normalize();

            Vector3 exit = Vector3.Reflect(travel, normal);
            exit.y = 0f;
            // Make sure the exit points away from the wall.
            if (Vector3.Dot(exit, normal) < 0.3f) exit = (exit + normal).normalized;

            float along = Mathf.Abs(Vector3.Dot(travel, normal));
            // A head-on aim (along = 1) gives 18 up and 7.2 out. A grazing aim (along = 0) gives
            // 15 up and 12 out.
            float upward = Mathf.Lerp(SybilStaticValues.wallKickUp, 18f, along);
            float outward = Mathf.Lerp(SybilStaticValues.wallKickOut, SybilStaticValues.wallKickOut * 0.6f, along);
            Vector3 velocity = exit.normalized * outward;
            velocity.y = upward;

            // Ungrounding keeps the motor from snapping back to the ground during the first 0.1 s.
            this.motor.Motor.ForceUnground(0.1f);
            this.motor.velocity = velocity;
            // The kick's outward speed becomes a carry, so it bleeds down and can be steered like
            // a jump.
            this.Carry(velocity, false);
            if (this.body.characterDirection) this.body.characterDirection.forward = exit;

            PlayAnimation("WallKick", 0.5f);
            Util.PlaySound("Play_Sybil_WallKick", base.gameObject);
        }

        private void UpdateWallRide(float dt) {
            if (this.motor.isGrounded) {
                this.EndWallRide();
                return;
            }

            if (this.wallRiding) this.ContinueWallRide(dt);
            else this.TryStartWallRide();
        }

        private void ContinueWallRide(float dt) {
            this.wallRideTimer -= dt;

            // The wall has to still be there: a ray back into it follows the surface as it turns,
            // and the ride ends when nothing is left against the body or the time runs out.
            bool wall = Physics.Raycast(this.body.corePosition, -this.wallNormal, out RaycastHit hit, this.body.radius + 0.9f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);

            if (this.wallRideTimer <= 0f || !wall) {
                this.EndWallRide();
                return;
            }

            this.wallNormal = hit.normal;
            // The tangent is projected onto the new normal each tick, so it follows curved walls.
            // Its y is then zeroed and it is renormalised.
            this.wallTangent = Vector3.ProjectOnPlane(this.wallTangent, this.wallNormal);
            this.wallTangent.y = 0f;
            this.wallTangent.Normalize();

            // The small push into the wall keeps the body against it.
            Vector3 velocity = this.wallTangent * SybilStaticValues.wallRideSpeed - this.wallNormal * 2f;
            // Vertical speed goes from +1.5 at the start to -2 when the 0.8 s run out. For
            // example, it is -0.25 with 0.4 s left.
            velocity.y = Mathf.Lerp(1.5f, -2f, 1f - this.wallRideTimer / SybilStaticValues.wallRideDuration);
            this.motor.velocity = velocity;
        }

        private void TryStartWallRide() {
            if (!this.inputBank || !this.inputBank.sprint.down) return; // Wall riding requires sprint input
            if (this.wallRidesLeft <= 0) return;
            // A ride cannot start while still rising faster than 3.
            if (this.motor.velocity.y > 3f) return;

            Vector3 horizontal = this.motor.velocity;
            horizontal.y = 0f;
            // A horizontal speed of at least 2 is required.
            if (horizontal.sqrMagnitude < 4f) return;
            if (!this.FindWall(out Vector3 normal, 0.6f)) return;

            Vector3 tangent = Vector3.ProjectOnPlane(horizontal, normal);
            tangent.y = 0f;
            // Travel that is too head-on leaves less than 1 along the wall, and no ride starts.
            if (tangent.sqrMagnitude < 1f) return;

            this.wallRiding = true;
            this.wallRidesLeft--;
            this.wallRideTimer = SybilStaticValues.wallRideDuration;
            this.wallNormal = normal;
            this.wallTangent = tangent.normalized;
            // The carry is stopped so it neither resumes after the ride nor keeps air control at
            // zero.
            this.StopCarry();
            if (this.body.characterDirection) this.body.characterDirection.forward = this.wallTangent;

            // Which side the wall is on relative to the direction of travel.
            bool leftWall = Vector3.Dot(Vector3.Cross(Vector3.up, this.wallTangent), normal) > 0f;
            PlayAnimation(leftWall ? "WallRideLeft" : "WallRideRight");
            Util.PlaySound("Play_Sybil_WallRide", base.gameObject);
        }

        public void EndWallRide() {
            // UpdateWallRide calls this on every grounded tick, and this guard keeps the animation
            // from being cut each time.
            if (!this.wallRiding) return;
            this.wallRiding = false;
            this.StopFullBodyAnimation();
        }

        // ---------- charge and power levels

        // 1 Power Level = 8 Charge, up to 3 Power Levels. The charge and the level are mirrored
        // into buff counts so that clients can read them.
        [Server]
        public void AddPower(float amount) {
            int before = this.PowerLevel;
            // The cap of 24 is three full levels.
            this.powerCharge = Mathf.Min(this.powerCharge + amount, SybilStaticValues.maxPowerLevel * SybilStaticValues.powerPerLevel);
            // For example, a charge of 17.5 gives level 2 and a charge buff count of 17.
            int level = Mathf.FloorToInt(this.powerCharge / SybilStaticValues.powerPerLevel);
            this.body.SetBuffCount(SybilAssets.chargeBuff.buffIndex, Mathf.FloorToInt(this.powerCharge));
            // The level buff and the sound are only touched when the level changes. The previous
            // level is read back from the buff count.
            if (level == before) return;
            this.body.SetBuffCount(SybilAssets.powerBuff.buffIndex, level);
            if (level > before) Util.PlaySound("Play_Sybil_PowerUp", base.gameObject);
        }

        // Spends up to the requested number of levels and returns how many were spent.
        [Server]
        public int SpendPower(int levels) {
            int spent = Mathf.Min(levels, this.PowerLevel);
            // Partial charge is kept. For example, spending 2 levels from 20 leaves 4.
            this.powerCharge = Mathf.Max(0f, this.powerCharge - spent * SybilStaticValues.powerPerLevel);
            this.body.SetBuffCount(SybilAssets.powerBuff.buffIndex, Mathf.FloorToInt(this.powerCharge / SybilStaticValues.powerPerLevel));
            this.body.SetBuffCount(SybilAssets.chargeBuff.buffIndex, Mathf.FloorToInt(this.powerCharge));
            return spent;
        }

        // The charge meter: one segment per Power Level, filled from the charge buff count.
        private void OnGUI() {
            // Only the controlling player's own body draws, and only on repaint events.
            if (!this.HasAuthority || !this.body.isPlayerControlled || Event.current.type != EventType.Repaint) return;

            // A single 1×1 white texture, created once and shared by all instances, is tinted
            // through GUI.color.
            if (!white) {
                white = new Texture2D(1, 1);
                white.SetPixel(0, 0, Color.white);
                white.Apply();
            }

            float currentCharge = this.body.GetBuffCount(SybilAssets.chargeBuff);
            int segments = SybilStaticValues.maxPowerLevel;
            // Sizes are given for 1080 px of screen height. At 1440 they scale by 1.33.
            float scale = Screen.height / 1080f;
            float totalWidth = 300f * scale;
            float height = 14f * scale;
            float gap = 6f * scale;
            float x = 122f * scale;
            float y = Screen.height - 128f * scale;
            // At 1080 px, (300 − 2·6) / 3 gives 96 px per segment.
            float segmentWidth = (totalWidth - gap * (segments - 1)) / segments;

            Color savedColor = GUI.color;
            for (int i = 0; i < segments; i++) {
                Rect rect = new Rect(x + i * (segmentWidth + gap), y, segmentWidth, height);
                GUI.color = new Color(0.08f, 0.05f, 0.15f, 0.85f);
                GUI.DrawTexture(rect, white);
                // For example, a charge of 13 fills segment 0 fully, segment 1 to 0.625 and leaves
                // segment 2 empty.
                float fill = Mathf.Clamp01(currentCharge / SybilStaticValues.powerPerLevel - i);
                GUI.color = fill >= 1f ? new Color(0.78f, 0.6f, 1f) : new Color(0.5f, 0.38f, 0.75f);
                GUI.DrawTexture(new Rect(rect.x + 2f, rect.y + 2f, (rect.width - 4f) * fill, rect.height - 4f), white);
            }
            // The colour is restored so that later GUI drawing is not tinted.
            GUI.color = savedColor;
        }
    }
}
