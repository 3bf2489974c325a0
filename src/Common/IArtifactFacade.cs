/*
 * Stores artifact states by id with add, remove and owner or slot lookups, resolves their data
 * definitions from a state or a type, and raises an int callback when an artifact changes.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public interface IArtifactFacade
    {

        Action<int> OnArtifactChanged { get; set; }
        IArtifactDataDefinition GetDataFor(IArtifactState state);
        IArtifactDataDefinition GetDataFor(ArtifactTypes type);

        int Count { get; }
        IReadOnlyList<IArtifactState> All { get; }
        IArtifactState Get(int id);
        void Add(IArtifactState state);
        void Remove(int id);
        IArtifactState[] GetForOwner(int ownerId);
        IArtifactState[] GetForOwner(int ownerId, InventorySlot slot);
        IArtifactState[] GetEquippedArtifactsFromSlot(ArtifactSlot slot, int ownerId);

        // Market
        Cost GetArtifactMarketBuyCost(ArtifactTypes artifactType);
        /// <summary>
        /// The buy cost has a type-only form and one that takes a specific artifact and the buying
        /// commander; the sell value takes only the type.
        /// </summary>
        Cost GetArtifactMarketBuyCost(IArtifactState artifact, ICommanderState buyer);
        Cost GetArtifactMarketSellValue(ArtifactTypes artifactType);
    }
}
