/*
 * Shows spell preview data in a battle view, or hides it.
 */
using System.Collections.Generic;

namespace _6_GameLogicLayer.Battle.Client.View
{
    public interface IBattleSpellPreviewHandler
    {
        void Show(IEnumerable<SpellPreviewData> previewData);

        void Hide();
    }
}
