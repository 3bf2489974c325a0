/*
 * Blueprint for a story actor component. Its priority of -999 ranks it below the others, and its
 * overridable data starts with a black-magic show effect and a disintegration hide effect.
 */
using System;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class StoryActorComponent : AbstractMapEntityComponentBlueprint
    {
        public override int Priority => -999;
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new StoryActorComponentOverridableData()
            {
                EffectShow = AdventureSpecialEffectType.BlackMagic,
                EffectHide = AdventureSpecialEffectType.Disintegration,
            };
        }

        public override Type ServerComponentType => typeof(ServerStoryActorComponent);

        public override Type ClientComponentType => typeof(ClientStoryActorComponent);
    }
}
