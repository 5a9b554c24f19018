/*
 * The server moves a thrown weapon through three modes: flying straight until it meets a wall, an
 * enemy or the end of its flight time, hovering above the enemy it struck, and returning to its
 * owner with growing speed until it is close enough to be destroyed. Each instance adds itself to
 * a static list while enabled, and Find looks up an owner's weapon there, which is how
 * SybilMovement knows the weapon is out. A kick starts on the owner's authority side in
 * TryKickAuthority, which pushes the kicker off and fires a signal projectile. On the server
 * SybilWeaponKickSignal then finds the weapon and calls Kick, which sets it flying again with
 * added damage.
 */
using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.Components {
    // The thrown weapon: flies forward, hovers over the first enemy it hits for a moment, then
    // returns to its owner and is caught. A kick near the owner sends it flying again.
    //
    // One instance per body, looked up by owner.
    public class SybilWeaponProjectile : MonoBehaviour {
        /// <summary>
        /// Seconds after which FixedUpdate destroys the weapon whatever its mode.
        /// </summary>
        private const float maxLifetime = 40f;
        private const float hitRadius = 1.2f;
        /// <summary>
        /// Used twice: as the distance from the owner's core that ends a return, and as the extra
        /// height above the victim's radius while hovering.
        /// </summary>
        private const float catchDistance = 1.2f;
        private const float kickCooldownTime = 0.35f;
        /// <summary>
        /// Shared by all instances, filled in OnEnable and emptied in OnDisable.
        /// </summary>
        private static readonly List<SybilWeaponProjectile> active = new List<SybilWeaponProjectile>();

        private enum Mode { Flying, Hovering, Returning }

        public ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private ProjectileNetworkTransform networkTransform;

        private Mode mode;
        private Vector3 direction;
        private float age;
        private float modeAge;
        private float returnSpeed;
        private HealthComponent hovered;
        private readonly HashSet<HealthComponent> hitThisFlight = new HashSet<HealthComponent>();
        /// <summary>
        /// Starts above zero, so a freshly thrown weapon cannot be kicked for its first quarter
        /// second.
        /// </summary>
        private float kickCooldown = 0.25f;

        public GameObject Owner {
            get { return this.controller ? this.controller.owner : null; }
        }

        // Kept in a list and checked with Unity's own bool conversion, so destroyed instances
        // are skipped.
        public static SybilWeaponProjectile Find(GameObject owner) {
            foreach (SybilWeaponProjectile candidate in active) {
                if (candidate && candidate.Owner == owner) return candidate;
            }
            return null;
        }

        // Whether the weapon is out at all, not where it is.
        public static bool HasOut(GameObject owner) {
            // The Unity object's bool conversion gives false for null or a destroyed instance.
            return Find(owner);
        }

        private void Awake() {
            this.controller = base.GetComponent<ProjectileController>();
            this.projectileDamage = base.GetComponent<ProjectileDamage>();
            this.networkTransform = base.GetComponent<ProjectileNetworkTransform>();
        }

        private void OnEnable() {
            active.Add(this);
        }

        private void OnDisable() {
            active.Remove(this);
        }

        private void Start() {
            this.direction = base.transform.forward;
        }

        private void FixedUpdate() {
            float dt = Time.fixedDeltaTime;
            // Counted down before the server check because TryKickAuthority reads it on the
            // kicker's side, which may be a client.
            this.kickCooldown -= dt;
            // Only the server moves the weapon and deals damage; clients see it through the
            // network transform.
            if (!NetworkServer.active) return;

            this.age += dt;
            this.modeAge += dt;

            GameObject ownerObject = this.Owner;
            CharacterBody body = ownerObject ? ownerObject.GetComponent<CharacterBody>() : null;
            // The weapon is removed when its owner has no body, no health component or is dead, or
            // when it has lived past maxLifetime.
            if (!body || !body.healthComponent || !body.healthComponent.alive || age > maxLifetime) {
                Destroy(base.gameObject);
                return;
            }

            switch (this.mode) {
                case Mode.Flying: Fly(body, dt); break;
                case Mode.Hovering: {
                    // While the victim lives the weapon follows a point above its core at 25 units
                    // per second, for example 2.2 units above it for a body of radius 1.
                    bool victimLive = this.hovered && this.hovered.alive;
                    if (victimLive) MoveTo(this.hovered.body.corePosition + Vector3.up * (this.hovered.body.radius + catchDistance), 25f, dt);
                    if (!victimLive || this.modeAge >= SybilStaticValues.weaponHoverTime) this.SetMode(Mode.Returning);
                    break;
                }
                case Mode.Returning: {
                    // Starts at 2 from SetMode and grows by 6 per second, so after one second of
                    // returning it moves at 8, capped at weaponReturnSpeed.
                    this.returnSpeed = Mathf.Min(this.returnSpeed + 6f * dt, SybilStaticValues.weaponReturnSpeed);
                    MoveTo(body.corePosition, this.returnSpeed, dt);
                    // Destroying the weapon is the catch: WeaponOut turns false and SybilMovement
                    // plays the catch animation on its next tick.
                    if (Vector3.Distance(base.transform.position, body.corePosition) < catchDistance) Destroy(base.gameObject);
                    break;
                }
            }

            // Pushes the server's moved transform to the network transform so clients follow it.
            if (this.networkTransform) this.networkTransform.SetValuesFromTransform();
        }

        private void SetMode(Mode next) {
            this.mode = next;
            this.modeAge = 0f;
            // Reset on every mode change, so each return starts slow.
            this.returnSpeed = 2f;
        }

        private void MoveTo(Vector3 target, float speed, float dt) {
            // MoveTowards never overshoots the target, so the catch distance is reached without
            // oscillating.
            Vector3 next = Vector3.MoveTowards(base.transform.position, target, speed * dt);
            // Faces the direction it is moving in.
            Vector3 travel = next - base.transform.position;
            if (travel.sqrMagnitude > 0.0001f) base.transform.rotation = Quaternion.LookRotation(travel);
            base.transform.position = next;
        }

        private void Fly(CharacterBody body, float dt) {
            Vector3 step = this.direction * SybilStaticValues.weaponSpeed * dt;

            RaycastHit wall;
            // The ray reaches 0.3 past this tick's step, so a wall is found before the step would
            // carry the weapon into it.
            if (Physics.Raycast(base.transform.position, this.direction, out wall, step.magnitude + 0.3f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                // Set back 0.4 along the flight direction so the weapon rests off the surface
                // before returning.
                base.transform.position = wall.point - this.direction * 0.4f;
                this.SetMode(Mode.Returning);
                return;
            }

            base.transform.position += step;
            base.transform.rotation = Quaternion.LookRotation(this.direction);

            // Enemies are searched for after the move, at the new position.
            HealthComponent victim = this.FindVictim(body);
            if (victim) {
                this.Hit(body, victim);
                this.hovered = victim;
                this.SetMode(Mode.Hovering);
            }
            else if (this.modeAge >= SybilStaticValues.weaponFlightTime) {
                this.SetMode(Mode.Returning);
            }
        }

        private HealthComponent FindVictim(CharacterBody body) {
            // Trigger colliders are included in the overlap.
            Collider[] hits = Physics.OverlapSphere(base.transform.position, hitRadius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            foreach (Collider collider in hits) {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                // The owner's own health component is never a victim.
                if (!victim || !victim.alive || victim == body.healthComponent) continue;
                if (this.hitThisFlight.Contains(victim)) continue;
                // The team check decides whether the hit may land on this victim.
                if (!FriendlyFireManager.ShouldDirectHitProceed(victim, body.teamComponent.teamIndex)) continue;
                return victim;
            }
            return null;
        }

        private void Hit(CharacterBody body, HealthComponent victim) {
            this.hitThisFlight.Add(victim);
            DamageInfo damageInfo = new DamageInfo {
                attacker = body.gameObject,
                inflictor = base.gameObject,
                damage = this.projectileDamage ? this.projectileDamage.damage : body.damage * SybilStaticValues.throwDamageCoefficient,
                crit = this.projectileDamage && this.projectileDamage.crit,
                position = base.transform.position,
                force = this.direction * 1500f,
                procCoefficient = 1f,
                damageType = DamageTypeCombo.GenericSecondary,
                damageColorIndex = DamageColorIndex.Default
            };
            victim.TakeDamage(damageInfo);
            // The hit is also passed to the global on-hit handlers, as well as the direct
            // TakeDamage call.
            GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
            EffectManager.SimpleImpactEffect(SybilAssets.hitEffect, base.transform.position, -this.direction, true);
        }

        // ---------- kick

        public static bool TryKickAuthority(CharacterBody body) {
            SybilWeaponProjectile self = SybilWeaponProjectile.Find(body.gameObject);
            // Checked on the calling side with its local cooldown and the weapon's position as
            // seen there.
            if (!self || self.kickCooldown > 0f) return false;
            if (Vector3.Distance(body.corePosition, self.transform.position) > SybilStaticValues.weaponReach) return false;

            // Kicked at the picked target if there is one, otherwise along the aim.
            Vector3 facing = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            HurtBox target = self.PickKickTarget(body, facing);

            Vector3 dir = target
                ? (target.transform.position - self.transform.position).normalized
                : facing.normalized;
            // Set locally at once so further presses before the server runs Kick fire no more
            // signals.
            self.kickCooldown = kickCooldownTime;

            Util.PlaySound("Play_Sybil_WallKick", body.gameObject);

            // The kicker pushes off the weapon in the opposite direction.
            SybilMovement movement = body.GetComponent<SybilMovement>();
            // Passing the reverse of the kick direction as the wall normal makes the kicker push
            // off away from where the weapon is sent.
            if (movement) movement.WallKick(-dir);

            // The weapon itself is redirected on the server by Kick(), through this signal projectile.
            FireProjectileInfo kick = new FireProjectileInfo {
                projectilePrefab = SybilAssets.weaponKickPrefab,
                position = self.transform.position,
                rotation = Util.QuaternionSafeLookRotation(dir),
                owner = body.gameObject,
                damage = 0f
            };
            // The signal carries no damage; only its position, facing and owner matter to
            // SybilWeaponKickSignal.
            ProjectileManager.instance.FireProjectile(kick);
            return true;
        }

        // The kick tracker's target wins; otherwise a search in front of the aim, preferring
        // anything other than the enemy currently being hovered over.
        private HurtBox PickKickTarget(CharacterBody body, Vector3 facing) {
            SybilKickTracker tracker = body.GetComponent<SybilKickTracker>();
            // A target from the tracker skips the search entirely.
            if (tracker && tracker.Target) return tracker.Target;

            const float reach = 70f;
            const float halfAngle = 75f;

            // Searches from the weapon, not the kicker, for enemies within 70 units and 75 degrees
            // of the aim that are in line of sight, nearest and most centred first.
            BullseyeSearch search = new BullseyeSearch();
            search.searchOrigin = base.transform.position;
            search.searchDirection = facing;
            search.maxDistanceFilter = reach;
            search.maxAngleFilter = halfAngle;
            search.teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex);
            search.sortMode = BullseyeSearch.SortMode.DistanceAndAngle;
            search.filterByLoS = true;
            search.RefreshCandidates();

            HurtBox fallback = null;
            foreach (HurtBox candidate in search.GetResults()) {
                // The first result that is not the hovered enemy is taken; the hovered one is
                // returned only when nothing else is found.
                if (candidate.healthComponent != this.hovered) return candidate;
                if (!fallback) fallback = candidate;
            }
            return fallback;
        }

        public void Kick(CharacterBody body, Vector3 kickDirection) {
            this.direction = kickDirection.normalized;

            // A kick adds damage on top of the throw's.
            if (this.projectileDamage) this.projectileDamage.damage += body.damage * SybilStaticValues.weaponKickStackCoefficient;

            // Clearing these lets the new flight strike any enemy again, including the one just
            // hovered over.
            this.hitThisFlight.Clear();
            this.hovered = null;
            this.kickCooldown = kickCooldownTime;
            // SetMode also resets modeAge, giving the kicked weapon a full flight time.
            this.SetMode(Mode.Flying);
        }
    }

    // Fired by the kicking player's side; on the server it redirects the owner's weapon along
    // its own forward direction and removes itself.
    public class SybilWeaponKickSignal : MonoBehaviour {
        private void Start() {
            // The redirect happens only on the server, where the weapon moves.
            if (!NetworkServer.active) return;
            ProjectileController controller = base.GetComponent<ProjectileController>();
            GameObject owner = controller ? controller.owner : null;
            CharacterBody body = owner ? owner.GetComponent<CharacterBody>() : null;
            SybilWeaponProjectile projectile = owner ? SybilWeaponProjectile.Find(owner) : null;
            // The signal's forward is the kick direction set in TryKickAuthority.
            if (body && projectile) projectile.Kick(body, base.transform.forward);
            // Destroyed wherever Start runs, whether or not a weapon was found.
            Destroy(base.gameObject);
        }
    }
}
