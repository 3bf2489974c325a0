/*
 * Stores an asset-editable list of battle considerations and attaches each non-null one to a given
 * option with the shared pool and context. Null list entries are skipped.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle {
    [CreateAssetMenu(fileName = "EditableBattleAiOption", menuName = "Commanders/AI/EditableBattleAiOption")]
    public class EditableConsiderationProvider : ScriptableObject, IEditableConsiderationProvider<BattleOptionContext> {
        [SerializeField] List<AbstractEditableConsideration<BattleDecisionInput>> _considerations = new();
        public List<AbstractEditableConsideration<BattleDecisionInput>> Considerations => _considerations;

        public void Populate(IAiOption<IDecisionInput> option, IAiPool aiPool, BattleOptionContext context) {
            foreach (AbstractEditableConsideration<BattleDecisionInput> consideration in _considerations) {
                if (consideration == null) {
                    continue;
                }
                // The cast throws if the option does not implement IAiOption<BattleDecisionInput>.
                consideration.Populate((IAiOption<BattleDecisionInput>) option, aiPool, context);
            }
        }
    }
}
