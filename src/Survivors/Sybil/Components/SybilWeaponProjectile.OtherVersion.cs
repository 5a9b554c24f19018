/*
 * Runs the thrown weapon on the server in three phases: it flies straight at 55 per second, hovers
 * above the first enemy it hits, then returns to its owner and is destroyed on arrival. Each
 * enabled instance registers in a static list, which lets SybilMovement ask whether its owner has
 * a weapon out and lets kicks find the weapon. A kick starts on the owner's authority side in
 * TryKickAuthority, which launches the owner and fires a zero-damage signal projectile.
 * SybilWeaponKickSignal receives that signal on the server and redirects the weapon through
 * KickServer. The transform is pushed to the network transform every server tick.
 */
using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil.Components
{
    public class SybilWeaponProjectile : MonoBehaviour
    {
        /// <summary>
        /// Filled in OnEnable and emptied in OnDisable; lookups by owner take the first match in
        /// list order.
        /// </summary>
        public static readonly List<SybilWeaponProjectile> all = new List<SybilWeaponProjectile>();

        public ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private ProjectileNetworkTransform networkTransform;

        private enum Mode
        {
            Flying,
            Hovering,
            Returning
        }

        private Mode mode = Mode.Flying;
        private Vector3 direction;
        /// <summary>
        /// modeAge restarts at each SetMode, while age never resets and ends the weapon after 40 s.
        /// </summary>
        private float modeAge;
        private float age;
        /// <summary>
        /// Counts down on every instance, server or not, because TryKickAuthority reads it on the
        /// kicker's side.
        /// </summary>
        private float kickCooldown;
        private HealthComponent hovered;
        /// <summary>
        /// Targets already hit in the current flight, cleared on each kick so a kicked weapon can
        /// hit them again.
        /// </summary>
        private readonly HashSet<HealthComponent> hitThisFlight = new HashSet<HealthComponent>();
        private float returnSpeed;
        private int kicks;

        public GameObject Owner => controller ? controller.owner : null;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
            networkTransform = GetComponent<ProjectileNetworkTransform>();
        }

        private void OnEnable()
        {
            all.Add(this);
        }

        private void OnDisable()
        {
            all.Remove(this);
        }

        private void Start()
        {
            direction = transform.forward;
            kickCooldown = 0.25f;
        }

        public static bool HasOut(GameObject owner)
        {
            return all.Any(p => p && p.Owner == owner);
        }

        /// <summary>
        /// Only the kick cooldown runs on clients; movement, timing and damage happen on the
        /// server.
        /// </summary>
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            kickCooldown -= dt;
            if (!NetworkServer.active)
            {
                return;
            }
            age += dt;
            modeAge += dt;
            GameObject owner = Owner;
            CharacterBody ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            // Destroyed when the owner, its body or its health component is gone, when the owner
            // is dead, or after 40 s.
            if (!ownerBody || !ownerBody.healthComponent || !ownerBody.healthComponent.alive || age > 40f)
            {
                Destroy(gameObject);
                return;
            }
            switch (mode)
            {
                case Mode.Flying:
                    Fly(ownerBody, dt);
                    break;
                case Mode.Hovering:
                    // Hovering follows a point 1.2 above the target's radius at up to 25 per
                    // second, for 0.9 s or until the target dies.
                    if (hovered && hovered.alive)
                    {
                        MoveTo(hovered.body.corePosition + Vector3.up * (hovered.body.radius + 1.2f), 25f, dt);
                    }
                    if (modeAge >= 0.9f || !hovered || !hovered.alive)
                    {
                        SetMode(Mode.Returning);
                    }
                    break;
                case Mode.Returning:
                    // Return speed starts at 2 from SetMode and rises 6 per second up to 14,
                    // reaching 5 after 0.5 s. Arriving within 1.2 of the owner's core destroys the
                    // weapon, which flips the owner's WeaponOut.
                    returnSpeed = Mathf.Min(returnSpeed + 6f * dt, 14f);
                    MoveTo(ownerBody.corePosition, returnSpeed, dt);
                    if (Vector3.Distance(transform.position, ownerBody.corePosition) < 1.2f)
                    {
                        Destroy(gameObject);
                    }
                    break;
            }
            if (networkTransform)
            {
                networkTransform.SetValuesFromTransform();
            }
        }

        /// <summary>
        /// Resets returnSpeed in every mode, though only Returning reads it.
        /// </summary>
        private void SetMode(Mode next)
        {
            mode = next;
            modeAge = 0f;
            returnSpeed = 2f;
        }

        /// <summary>
        /// Faces the direction actually moved; steps shorter than 0.01 keep the old rotation,
        /// avoiding a LookRotation of a near-zero vector.
        /// </summary>
        private void MoveTo(Vector3 target, float speed, float dt)
        {
            Vector3 next = Vector3.MoveTowards(transform.position, target, speed * dt);
            Vector3 delta = next - transform.position;
            if (delta.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.LookRotation(delta);
            }
            transform.position = next;
        }

        /// <summary>
        /// Casts ahead against world geometry by the step plus 0.3 before moving; a hit parks the
        /// weapon 0.4 short of the surface and sends it back.
        /// </summary>
        private void Fly(CharacterBody body, float dt)
        {
            Vector3 step = direction * 55f * dt;
            if (Physics.Raycast(transform.position, direction, out RaycastHit hit, step.magnitude + 0.3f,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point - direction * 0.4f;
                SetMode(Mode.Returning);
                return;
            }
            transform.position += step;
            transform.rotation = Quaternion.LookRotation(direction);

            // At most one target is damaged per tick: the first valid collider in the overlap,
            // after which the weapon hovers over it.
            float radius = 1.2f;
            Collider[] overlaps = Physics.OverlapSphere(transform.position, radius,
                LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            foreach (Collider overlap in overlaps)
            {
                HurtBox box = overlap.GetComponent<HurtBox>();
                HealthComponent target = box ? box.healthComponent : null;
                // Skips dead targets, the owner and targets already hit, then applies the
                // friendly-fire check for the owner's team.
                if (!target || !target.alive || target == body.healthComponent || hitThisFlight.Contains(target))
                {
                    continue;
                }
                if (!FriendlyFireManager.ShouldDirectHitProceed(target, body.teamComponent.teamIndex))
                {
                    continue;
                }
                hitThisFlight.Add(target);

                // Damage comes from the projectile's damage component, which kicks raise, or else
                // five times the owner's damage. The global hit handlers run so proc effects apply
                // at coefficient 1.
                DamageInfo info = new DamageInfo
                {
                    attacker = body.gameObject,
                    inflictor = gameObject,
                    damage = projectileDamage ? projectileDamage.damage : body.damage * 5f,
                    crit = projectileDamage && projectileDamage.crit,
                    position = transform.position,
                    force = direction * 1500f,
                    procCoefficient = 1f,
                    damageType = DamageTypeCombo.GenericSecondary
                };
                target.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, target.gameObject);
                GlobalEventManager.instance.OnHitAll(info, target.gameObject);
                EffectManager.SimpleImpactEffect(SybilAssets.hitEffect, transform.position, -direction, true);

                hovered = target;
                SetMode(Mode.Hovering);
                return;
            }

            // A flight that hits nothing turns back after 0.7 s, about 38 units at 55 per second.
            if (modeAge >= 0.7f)
            {
                SetMode(Mode.Returning);
            }
        }

        public static SybilWeaponProjectile Find(GameObject owner)
        {
            return all.FirstOrDefault(p => p && p.Owner == owner);
        }

        /// <summary>
        /// Succeeds only when a weapon owned by the body exists, its cooldown is over and it lies
        /// within 2.6 of the body's core.
        /// </summary>
        public static bool TryKickAuthority(CharacterBody body)
        {
            SybilWeaponProjectile weapon = Find(body.gameObject);
            if (!weapon || weapon.kickCooldown > 0f || Vector3.Distance(body.corePosition, weapon.transform.position) > 2.6f)
            {
                return false;
            }

            Vector3 aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = weapon.transform.position,
                searchDirection = aim,
                maxDistanceFilter = 70f,
                maxAngleFilter = 75f,
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                filterByLoS = true
            };
            search.RefreshCandidates();

            SybilKickTracker tracker = body.GetComponent<SybilKickTracker>();
            // The target is the kick tracker's target if it has one, else the best search result
            // that isn't the enemy being hovered, else any result; with no target the kick follows
            // the aim.
            HurtBox target = tracker && tracker.Target ? tracker.Target : search.GetResults()
                .FirstOrDefault(h => h.healthComponent != weapon.hovered) ?? search.GetResults().FirstOrDefault();

            Vector3 dir = target
                ? (target.transform.position - weapon.transform.position).normalized
                : aim.normalized;

            // Blocks another kick from this side for 0.35 s.
            weapon.kickCooldown = 0.35f;
            Util.PlaySound("Play_Sybil_WallKick", body.gameObject);
            SybilMovement movement = body.GetComponent<SybilMovement>();
            if (movement)
            {
                // The owner bounces off the weapon as if off a wall facing back along the kick, so
                // the launch points away from the kick direction.
                movement.WallKick(-dir);
            }

            // The zero-damage projectile carries the kick to the server: its rotation holds the
            // direction and its owner identifies the weapon.
            FireProjectileInfo signal = new FireProjectileInfo
            {
                projectilePrefab = SybilAssets.weaponKickPrefab,
                position = weapon.transform.position,
                rotation = Util.QuaternionSafeLookRotation(dir),
                owner = body.gameObject,
                damage = 0f
            };
            ProjectileManager.instance.FireProjectile(signal);
            return true;
        }

        /// <summary>
        /// Each kick adds three times the kicker's damage to the projectile's damage, so two kicks
        /// add six times. It also lets earlier targets be hit again, drops the hover target and
        /// restarts flight with a fresh 0.7 s limit.
        /// </summary>
        public void KickServer(CharacterBody body, Vector3 kickDirection)
        {
            direction = kickDirection.normalized;
            kicks++;
            if (projectileDamage)
            {
                projectileDamage.damage += body.damage * 3f;
            }
            hitThisFlight.Clear();
            hovered = null;
            kickCooldown = 0.35f;
            SetMode(Mode.Flying);
        }
    }

    /// <summary>
    /// On the server, Start looks up the owner's weapon, kicks it along this object's forward and
    /// destroys this object at once; on clients Start does nothing.
    /// </summary>
    public class SybilWeaponKickSignal : MonoBehaviour
    {
        private void Start()
        {
            if (NetworkServer.active)
            {
                ProjectileController controller = GetComponent<ProjectileController>();
                GameObject owner = controller ? controller.owner : null;
                CharacterBody body = owner ? owner.GetComponent<CharacterBody>() : null;
                SybilWeaponProjectile weapon = owner ? SybilWeaponProjectile.Find(owner) : null;
                if (body && weapon)
                {
                    weapon.KickServer(body, transform.forward);
                }
                Destroy(gameObject);
            }
        }
    }
}
