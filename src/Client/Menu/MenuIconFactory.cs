/*
 * Maps each icon request to a path made from a category folder and the enum value's name, and
 * loads it synchronously through the injected data loader. The Async getters only wrap that
 * result, while the plain getters return the sprite directly.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Menu icons read from the game data under Icons/. The sprites are loaded at once, so every
    /// Async getter returns a completed Async; an icon the data doesn't hold comes back as null.
    /// </summary>
    public class MenuIconFactory : IMenuIconFactory
    {
        private const string IconFolder = "Icons/";

        private readonly IDataLoader _dataLoader;

        public MenuIconFactory(IDataLoader dataLoader)
        {
            _dataLoader = dataLoader;
        }

        public Async<Sprite> GetResourceIcon(ResourceType type, bool largeIcon = false)
        {
            // The enum value is joined by its name; for example, a value named X with largeIcon
            // true loads Icons/Resources/Large/X.
            return LoadAsync((largeIcon ? "Resources/Large/" : "Resources/") + type);
        }

        public Async<Sprite> GetInputIcon(InputType type)
        {
            return LoadAsync("Input/" + type);
        }

        public Async<Sprite> GetLargeEssenceIcon(EssenceType type)
        {
            return LoadAsync("Essences/Large/" + type);
        }

        public Async<Sprite> GetLargeNonActiveEssenceIcon(EssenceType type)
        {
            return LoadAsync("Essences/LargeNonActive/" + type);
        }

        public Async<Sprite> GetSmallEssenceIcon(EssenceType type)
        {
            return LoadAsync("Essences/Small/" + type);
        }

        public Async<Sprite> GetEssenceIconWithoutBackground(EssenceType type)
        {
            return LoadAsync("Essences/NoBackground/" + type);
        }

        public Async<Sprite> GetEssenceSymbol(EssenceType type)
        {
            return LoadAsync("Essences/Symbols/" + type);
        }

        /// <summary>
        /// Fixed icons with no enum part sit directly under the icon folder.
        /// </summary>
        public Sprite GetTroopIcon()
        {
            return Load("Troop");
        }

        public Sprite GetBuildingInProgressIcon()
        {
            return Load("BuildingInProgress");
        }

        public Sprite GetUpgradeIcon()
        {
            return Load("Upgrade");
        }

        public Sprite GetDefenceIcon()
        {
            return Load("Defence");
        }

        public Sprite GetPillageIcon()
        {
            return Load("Pillage");
        }

        private Async<Sprite> LoadAsync(string path)
        {
            // Load runs now, on the calling thread, before the Async is built.
            return Async<Sprite>.MakePrecompleted(Load(path));
        }

        private Sprite Load(string path)
        {
            // Every path gets the folder prefix here, so callers pass paths relative to Icons/.
            return _dataLoader.Load<Sprite>(IconFolder + path);
        }
    }
}
