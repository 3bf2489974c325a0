/*
 * Wraps an AiBuildPlan in a ScriptableObject asset created from the editor's asset menu.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [CreateAssetMenu(fileName = "AiBuildPlan", menuName = "Commanders/AI/Ai Build Plan specification")]
    public class AiBuildPlanSpecification : ScriptableObject
    {
        [SerializeField] public AiBuildPlan Plan;
    }
}
