// Stand-in for the game's target finding: friendly fire, the bullseye search over hurt boxes,
// and the indicator shown on a target.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class FriendlyFireManager
    {
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            TeamComponent team = victim.GetComponent<TeamComponent>();
            return !team || team.teamIndex != attackerTeamIndex;
        }
    }

    public class BullseyeSearch
    {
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

        public void RefreshCandidates()
        {
        }

        public void FilterOutGameObject(GameObject gameObject)
        {
        }

        public IEnumerable<HurtBox> GetResults()
        {
            return new HurtBox[0];
        }
    }

    public class Indicator
    {
        public Transform targetTransform;
        public bool active;
        public GameObject visualizerInstance;

        public Indicator(GameObject owner, GameObject visualizerPrefab)
        {
        }
    }
}
