// Stand-in for the game's target finding: friendly fire, the bullseye search over hurt boxes,
// and the indicator shown on a target.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public static class FriendlyFireManager
    {
        /// <summary>
        /// Hits on the attacker's own team are always refused here, with no friendly fire setting,
        /// unlike the game's manager, which lets them through when friendly fire is on.
        /// </summary>
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            TeamComponent team = victim.GetComponent<TeamComponent>();
            return !team || team.teamIndex != attackerTeamIndex;
        }
    }

    // Finds the hurt boxes of the teams in the mask within the distance and the angle of the
    // search direction, in line of sight through the world if asked.
    public class BullseyeSearch
    {
        /// <summary>
        /// The game's SortMode also offers None and Distance; with only these two here, a new
        /// search sorts by angle.
        /// </summary>
        public enum SortMode
        {
            Angle,
            DistanceAndAngle
        }

        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public TeamMask teamMaskFilter;
        public SortMode sortMode;
        public bool filterByLoS = true;

        private List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            candidates = Engine.scene
                .Where(g => g.running)
                .SelectMany(g => g.GetComponents<HurtBox>())
                .Where(h => h.healthComponent && h.healthComponent.alive && teamMaskFilter.HasTeam(h.healthComponent.body.teamComponent.teamIndex))
                .Where(h => Distance(h) <= maxDistanceFilter && Angle(h) <= maxAngleFilter)
                .Where(h => !filterByLoS || !Physics.Raycast(searchOrigin, h.transform.position - searchOrigin, out _, Distance(h), LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                .ToList();
        }

        public void FilterOutGameObject(GameObject gameObject)
        {
            candidates.RemoveAll(h => h.healthComponent.gameObject == gameObject);
        }

        public IEnumerable<HurtBox> GetResults()
        {
            return sortMode == SortMode.Angle
                ? candidates.OrderBy(Angle)
                : candidates.OrderBy(Distance).ThenBy(Angle);
        }

        private float Distance(HurtBox hurtBox) => (hurtBox.transform.position - searchOrigin).magnitude;
        private float Angle(HurtBox hurtBox) => Vector3.Angle(searchDirection, hurtBox.transform.position - searchOrigin);
    }

    // Shows an instance of the visualizer on the target while active.
    public class Indicator
    {
        private readonly GameObject visualizerPrefab;
        private Transform target;
        private bool isActive;

        public GameObject visualizerInstance { get; private set; }

        public Indicator(GameObject owner, GameObject visualizerPrefab)
        {
            this.visualizerPrefab = visualizerPrefab;
        }

        public Transform targetTransform
        {
            get { return target; }
            set
            {
                target = value;
                Refresh();
            }
        }

        public bool active
        {
            get { return isActive; }
            set
            {
                isActive = value;
                Refresh();
            }
        }

        private void Refresh()
        {
            if (isActive && target)
            {
                if (!visualizerInstance)
                {
                    visualizerInstance = Object.Instantiate(visualizerPrefab);
                }
                visualizerInstance.transform.position = target.position;
            }
            else if (visualizerInstance)
            {
                Object.Destroy(visualizerInstance);
                visualizerInstance = null;
            }
        }
    }
}
