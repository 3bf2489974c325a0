/*
 * Shows floating spell-damage previews over battle troops, using a pool of preview widgets. Show
 * first recycles all current previews. Then, for each troop with nonzero predicted damage, it
 * takes a widget, places it at the troop view's head node, and fills in damage, kills and, for
 * resistant troops, a localized resistance note. Recycling stops a preview and fades it out over
 * 0.2 seconds before clearing and hiding it. The pool is built in Start, so Show and Hide need
 * Start to have run.
 */
using DG.Tweening;
using SongsOfConquest;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace _6_GameLogicLayer.Battle.Client.View
{
    /// <summary>
    /// Pairs a troop with the predicted spell numbers shown over it.
    /// </summary>
    public struct SpellPreviewData
    {
        public IBattleTroopState Troop { get; }
        public SpellPreview SpellPreview { get; }

        public SpellPreviewData(IBattleTroopState troop, SpellPreview spellPreview)
        {
            Troop = troop;
            SpellPreview = spellPreview;
        }
    }
    
    public class BattleSpellPreviewHandler : MonoBehaviour, IBattleSpellPreviewHandler
    {
        [SerializeField] BattleSpellPreview _spellPreviewPrefab = null;
        [SerializeField] Transform _previewContainer = null;
        
        [Inject] DiContainer _container = null;
        [Inject] IBattleViewManager _viewManager = null;
        [Inject] ILocalizationHandler _localizationHandler = null;

        Fennelia.Utilities.SimplePool<BattleSpellPreview> _spellPreviewPool;

        void Start()
        {
            _spellPreviewPool = new Fennelia.Utilities.SimplePool<BattleSpellPreview>(
                () =>
                {
                    // Instances are created through the DI container, so their injected fields are
                    // filled.
                    var instance = _container.InstantiatePrefab(_spellPreviewPrefab);
                    instance.transform.SetParent(_previewContainer.transform);
                    // SetParent keeps the world position by default, which can change localScale,
                    // so the scale is reset to one.
                    instance.transform.localScale = Vector3.one;
                    return instance.GetComponent<BattleSpellPreview>();
                },
                0,
                true,
                PreviewActivateSequence,
                PreviewDeactivateSequence,
                null);
        }

        void PreviewActivateSequence(BattleSpellPreview preview)
        {
            preview.gameObject.SetActive(true);
        }
        
        void PreviewDeactivateSequence(BattleSpellPreview preview)
        {
            preview.Stop();
            // The widget is only cleared and deactivated once the fade finishes.
            preview.CanvasGroup.DOFade(0, 0.2f).OnComplete(() =>
            {
                preview.Clear();
                preview.gameObject.SetActive(false);
            });
        }

        public void Show(System.Collections.Generic.IEnumerable<SpellPreviewData> previewData)
        {
            Hide();
            foreach (var data in previewData)
            {
                // Troops with zero predicted damage get no preview at all.
                if (data.SpellPreview.Damage == 0)
                {
                    continue;
                }
                var preview = _spellPreviewPool.Take();
                // The cast throws if the troop view does not implement ISpecialEffectTarget.
                var spawnPos = ((ISpecialEffectTarget)_viewManager.GetTroopView(data.Troop.Id)).CharacterNodes.HeadNode.position;
                var damage = data.SpellPreview.Damage.ToString();
                var kills = data.SpellPreview.Kills.ToString();
                var resistance = string.Empty;
                if (data.Troop.Stats.SpellDamageResistancePercent.GetValue() > 0)
                {
                    // For example, a resistance of 25 becomes a negatively colored "-25%" inserted
                    // into the localized text.
                    resistance = _localizationHandler.GetText("Battle/InspectTroop/SpellPreview/Resistance", ("-" + data.Troop.Stats.SpellDamageResistancePercent.GetValue().ToString() + "%").ColorNegative());
                }
                preview.Setup(spawnPos, damage, kills, resistance);
            }
        }

        public void Hide()
        {
            // Show calls this first, so previews from an earlier Show never stay next to new ones.
            _spellPreviewPool.RecycleAll();
        }
    }
}
