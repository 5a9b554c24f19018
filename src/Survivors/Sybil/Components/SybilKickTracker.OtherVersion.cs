/*
 * Picks and marks the enemy that an airborne kick would aim at, for the locally controlled body.
 * On the authority, FixedUpdate searches a cone down the aim ray every 0.1 seconds and keeps the
 * result closest to the crosshair in Target. It drops Target once its health component is missing
 * or dead and points the indicator at it. Update then tints the indicator's sprites each frame
 * from whether SybilWeaponProjectile.HasOut reports a weapon out and whether the Body state
 * machine is in DropKick.
 */
using System.Linq;
using RoR2;
using SybilMod.Survivors.Sybil.SkillStates;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.Components
{
    // Marks what Space would kick.
    public class SybilKickTracker : MonoBehaviour
    {
        /// <summary>
        /// Search limits: targets up to 70 units away and within 25 degrees of the aim direction.
        /// </summary>
        public const float range = 70f;
        public const float angle = 25f;

        public HurtBox Target { get; private set; }

        private CharacterBody body;
        private Indicator indicator;
        private float searchTimer;
        private static readonly Color inHand = new Color(1f, 0.85f, 0.15f);
        private static readonly Color kicking = new Color(0.3f, 0.65f, 1f);

        private void Awake()
        {
            this.body = base.GetComponent<CharacterBody>();
            this.indicator = new Indicator(
                base.gameObject,
                LegacyResourcesAPI.Load<GameObject>("Prefabs/HuntressTrackingIndicator"));
        }

        private void FixedUpdate()
        {
            if (!this.body || !this.body.hasEffectiveAuthority || !this.body.inputBank) return;

            this.searchTimer -= Time.fixedDeltaTime;
            if (this.searchTimer <= 0f)
            {
                this.searchTimer = 0.1f;
                this.Target = this.Search();
            }
            // Checked every tick, not only on search ticks, so a kill clears the mark without
            // waiting up to 0.1 seconds for the next search.
            if (this.Target && (!this.Target.healthComponent || !this.Target.healthComponent.alive))
                this.Target = null;

            this.indicator.targetTransform = this.Target ? this.Target.transform : null;
            this.indicator.active = this.Target;
        }

        private void Update()
        {
            // Target is only set on the authority, so on other clients this returns before any
            // recolouring.
            if (!this.Target || this.indicator.visualizerInstance == null) return;
            bool hasOut = SybilWeaponProjectile.HasOut(base.gameObject);
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Body");
            bool isKicking = bodyMachine && bodyMachine.state is DropKick;
            // Weapon not out gives the inHand tint, weapon out with the Body machine in DropKick
            // gives the kicking tint, and weapon out otherwise gives white.
            Color c = !hasOut ? inHand : isKicking ? kicking : Color.white;
            foreach (SpriteRenderer sr in this.indicator.visualizerInstance.GetComponentsInChildren<SpriteRenderer>())
                sr.color = c;
        }

        private HurtBox Search()
        {
            Ray ray = this.body.inputBank.GetAimRay();
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = ray.origin,
                searchDirection = ray.direction,
                maxDistanceFilter = SybilKickTracker.range,
                maxAngleFilter = SybilKickTracker.angle,
                teamMaskFilter = TeamMask.GetEnemyTeams(this.body.teamComponent.teamIndex),
                sortMode = BullseyeSearch.SortMode.Angle,
                filterByLoS = true
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(base.gameObject);
            // Sorted by angle, so the first result is the hurt box closest to the crosshair;
            // FirstOrDefault gives null when nothing passes the filters.
            return search.GetResults().FirstOrDefault();
        }

        private void OnDisable()
        {
            if (this.indicator != null) this.indicator.active = false;
        }
    }
}
