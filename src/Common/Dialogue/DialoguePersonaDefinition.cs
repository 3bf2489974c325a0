/*
 * Unity assets that store each dialogue persona's name key, portrait source, referenced troop or
 * map entity, and colour. A manifest asset finds them by id. Serialized fields are exposed only
 * through read-only properties. The persona manager reads these values to build names and portrait
 * loaders, and the dialogue repairer reads them to convert entries.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Dialogue
{
    [CreateAssetMenu(fileName = "NewPersona", menuName = "Commanders/Dialogue/PersonaDefinition")]
    public class DialoguePersonaDefinition : ManifestableObject, IDialoguePersonaDefinition
    {
        [SerializeField] private string _nameKey = string.Empty;

        public string NameKey => _nameKey;

        [SerializeField] private Client.DynamicPortraitLoaderType _portraitType;

        public Client.DynamicPortraitLoaderType PortraitType => _portraitType;

        /// <summary>
        /// Built fresh from the asset's own name on each read, not from a stored field, so renaming
        /// the asset changes the commander it refers to.
        /// </summary>
        public CommanderReference CommanderReference => new CommanderReference(name);

        [SerializeField] private TroopReference _troopReference;

        public TroopReference TroopReference => _troopReference;

        [SerializeField] private AdventureMapEntities _adventureMapEntityReference;

        [SerializeField] private Sprite _sprite;

        public Sprite Sprite => _sprite;

        /// <summary>
        /// The enum value is cast to the ushort blueprint id that the map entity manifest's
        /// GetBlueprint takes.
        /// </summary>
        public ushort MapEntityBlueprintId => (ushort)_adventureMapEntityReference;

        /// <summary>
        /// Passed together with the blueprint id when a map entity portrait loader is built.
        /// </summary>
        [SerializeField] private int _mapEntityLevel = 1;

        public int MapEntityLevel => _mapEntityLevel;

        /// <summary>
        /// This default is also the colour the persona manager puts into every manifest persona's
        /// payload unless the asset overrides it.
        /// </summary>
        [SerializeField] private Color _color = new Color(0.94f, 0.51f, 0.03f);

        public Color Color => _color;

        private void SetToDefault()
        {
            _color = new Color(0.94f, 0.51f, 0.03f);
        }
        private void SetToHostileBrown()
        {
            _color = new Color(0.5607843f, 0.4588235f, 0.2784314f);
        }
        private void SetAsBlue()
        {
            _color = new Color(0.1176471f, 0.3647059f, 0.5803922f);
        }
        private void SetAsPurple()
        {
            _color = new Color(0.3882353f, 0.1764706f, 0.654902f);
        }
        private void SetAsRed()
        {
            _color = new Color(0.6470588f, 0.1333333f, 0.08235294f);
        }
        private void SetAsGreen()
        {
            _color = new Color(0.1294118f, 0.4901961f, 0.1019608f);
        }
        private void SetAsDarkBlue()
        {
            _color = new Color(0.1725490f, 0.2470588f, 0.6509804f);
        }
        private void SetAsYellow()
        {
            _color = new Color(0.6431373f, 0.5176471f, 0.07450981f);
        }
        private void SetAsTeal()
        {
            _color = new Color(0.09803922f, 0.4901961f, 0.3843137f);
        }
        private void SetAsOrange()
        {
            _color = new Color(0.6862745f, 0.3647059f, 0.05882353f);
        }
    }

    [CreateAssetMenu(fileName = "DialoguePersonaManifest", menuName = "Commanders/Dialogue/PersonaManifest")]
    public class DialoguePersonaManifest : AbstractManifest<DialoguePersonaDefinition>, IDialoguePersonaManifest
    {
        /// <summary>
        /// Each read copies the stored list into a new array.
        /// </summary>
        public IDialoguePersonaDefinition[] All
        {
            get
            {
                return _objects.ToArray();
            }
        }

        /// <summary>
        /// Single throws both when no persona has the id and when several share it, so every
        /// persona id in the manifest must be unique.
        /// </summary>
        public IDialoguePersonaDefinition GetDefinition(ushort Id)
        {
            return _objects.Single(x => x.Id == Id);
        }
    }
}
