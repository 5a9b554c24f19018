/*
 * Picks the enemy nearest her crosshair and shows a tracking indicator on it for the player who
 * controls her. Only on the instance with authority does FixedUpdate rerun the search every 0.1
 * seconds, drop a target that died in between, and point the indicator at whatever is left. Update
 * then recolors the indicator each frame from the weapon projectile's state and from the "Body"
 * state machine. On other instances Target stays null, so their Update returns at once.
 */
using System.Linq;
using SybilMod.Survivors.Sybil.SkillStates;
using RoR2;
using UnityEngine;

namespace SybilMod.Survivors.Sybil.Components
{
    // Marks the enemy in front of her as the target for the thrown weapon.
    public class SybilKickTracker : MonoBehaviour
    {
        /// <summary>
        /// Search limits: 70 meters along the aim ray and 25 degrees either side of it.
        /// </summary>
        public const float range = 70f;
        public const float angle = 25f;

        private static readonly Color inHandColor = new Color(1f, 0.85f, 0.15f);
        private static readonly Color kickingColor = new Color(0.3f, 0.65f, 1f);

        /// <summary>
        /// The marked target can lag up to 0.1 seconds behind the crosshair, because the search
        /// runs only this often.
        /// </summary>
        private const float searchInterval = 0.1f;

        private CharacterBody body;
        private EntityStateMachine bodyMachine;
        private Indicator indicator;
        private float searchTimer;

        public HurtBox Target { get; private set; }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            indicator = new Indicator(gameObject, LegacyResourcesAPI.Load<GameObject>("Prefabs/HuntressTrackingIndicator"));
        }

        private void Start()
        {
            // Stays null if no state machine has that name, and Update then treats her as never
            // kicking.
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
        }

        private void FixedUpdate()
        {
            // Only the instance with authority over the body searches, and without an input bank
            // there is no aim ray to search along.
            if (!body || !body.hasEffectiveAuthority || !body.inputBank)
            {
                return;
            }

            searchTimer -= Time.fixedDeltaTime;
            if (searchTimer <= 0f)
            {
                searchTimer = searchInterval;
                Target = Search();
            }

            // This check runs every tick, so a target killed between searches is dropped at once
            // instead of up to 0.1 seconds later.
            if (Target && (!Target.healthComponent || !Target.healthComponent.alive))
            {
                Target = null;
            }

            indicator.targetTransform = Target ? Target.transform : null;
            // Unity's object-to-bool conversion means the indicator shows only while a live target
            // is held.
            indicator.active = Target;
        }

        // Tints the indicator by whether the weapon is in hand, thrown, or being kicked.
        private void Update()
        {
            if (!Target || !indicator.visualizerInstance)
            {
                return;
            }

            bool thrown = SybilWeaponProjectile.HasOut(gameObject);
            bool kicking = bodyMachine && bodyMachine.state is DropKick;
            // Yellow while the weapon is in hand, blue while it is thrown and she is in DropKick,
            // and white while it is thrown and she is doing anything else.
            Color color = !thrown ? inHandColor : kicking ? kickingColor : Color.white;
            foreach (SpriteRenderer sprite in indicator.visualizerInstance.GetComponentsInChildren<SpriteRenderer>())
            {
                sprite.color = color;
            }
        }

        private HurtBox Search()
        {
            Ray aim = body.inputBank.GetAimRay();

            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                maxDistanceFilter = range,
                maxAngleFilter = angle,
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                sortMode = BullseyeSearch.SortMode.Angle,
                filterByLoS = true
            };
            search.RefreshCandidates();
            // Removes her own hurt boxes so she can never mark herself.
            search.FilterOutGameObject(gameObject);

            // Results are sorted by angle, so the first one is the enemy closest to the crosshair;
            // the result is null when nothing passes the filters.
            return search.GetResults().FirstOrDefault();
        }

        private void OnDisable()
        {
            // FixedUpdate no longer runs once the component is disabled, so the indicator is
            // hidden here.
            if (indicator != null)
            {
                indicator.active = false;
            }
        }
    }
}
