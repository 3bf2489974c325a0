/*
 * Story actor on the map: a named wielder, troop or prisoner with a team, an artwork direction and
 * a portrait loader. Its visibility is read through GetIsVisible and set through SetIsVisible, and
 * OnVisibleChanged reports changes with an AdventureSpecialEffectType beside the EffectShow and
 * EffectHide values.
 */
using SongsOfConquest.Client;
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IStoryActorComponent : IMapEntityComponent
    {
        public Action<AdventureSpecialEffectType> OnVisibleChanged { get; set; }
        
        public string Name { get; }
        public StoryActorType Type { get; }
        public CommanderReference Wielder { get; }
        public TroopReference Troop { get; }
        public StoryActorPrisonerType PrisonerType { get; }
        bool GetIsVisible();
        void SetIsVisible(bool isVisible, bool suppressEffect);
        StartingTeamType Team { get; }
        ArtworkDirection ArtworkDirection { get; }
        IDynamicPortraitLoader GetPortraitLoader();
        AdventureSpecialEffectType EffectShow { get; }
        AdventureSpecialEffectType EffectHide { get; }
    }
}
