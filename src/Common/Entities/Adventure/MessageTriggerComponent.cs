/*
 * Defines a map entity that shows a message when a commander comes near it. The blueprint is
 * marked obsolete in favour of the area trigger component. It turns its serialized fields into
 * overridable data with no camera focus. The common component decides on each trigger whether to
 * fire. AI-controlled commanders and commanders beyond the set distance are ignored, and hint
 * popups skip the restriction check. Everything else goes through the configured restriction
 * against the entity's trigger stats.
 */
using System;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Obsolete("Use the area trigger component instead.")]
    public class MessageTriggerComponent : AbstractMapEntityComponentBlueprint
    {

        [SerializeField]
        private MessageType _messageType = MessageType.StoryText;
        [SerializeField]
        private string _header;
        [SerializeField]
        private string _message;
        [SerializeField]
        private float _distance = 1F;
        [SerializeField]
        private InteractionRestriction _restriction = new InteractionRestriction();
        [SerializeField]
        private string _soundKey;

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // Each field maps across one to one, except Camera, which is always None because the
            // blueprint has no camera field.
            return new MessageTriggerComponentOverridableData
            {
                MessageType = _messageType,
                Header = _header,
                Message = _message,
                Distance = _distance,
                Camera = CameraFocusPointIdentifier.None,
                Restriction = _restriction,
                SoundKey = _soundKey,
            };
        }

        public override Type ServerComponentType => typeof(ServerMessageTriggerComponent);
        public override Type ClientComponentType => typeof(ClientMessageTriggerComponent);

        public override int Priority => 0;
    }

    [Serializable]
    public class MessageTriggerComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/MessageTriggerComponentOverridableData/MessageType")]
        public MessageType MessageType = MessageType.StoryText;
        [LevelEditor("LevelEditor/MessageTriggerComponentOverridableData/Header")]
        public string Header;
        [LevelEditor("LevelEditor/MessageTriggerComponentOverridableData/Message")]
        public string Message;
        [LevelEditor("LevelEditor/MessageTriggerComponentOverridableData/Distance")]
        public float Distance = 1F;
        [LevelEditor("LevelEditor/MessageTriggerComponentOverridableData/Camera")]
        public CameraFocusPointIdentifier Camera;
        [LevelEditor("LevelEditor/MessageTriggerComponentOverridableData/Restriction")]
        public InteractionRestriction Restriction = new InteractionRestriction();
        [LevelEditor("LevelEditor/MessageTriggerComponentOverridableData/SoundKey")]
        public string SoundKey;
    }

    public abstract class
        CommonMessageTriggerComponent : AbstractAdventureMapEntityComponent<MessageTriggerComponentOverridableData,
            EmptyMapEntityComponentStaticData, IMessageTriggerComponent>, IMessageTriggerComponent
    {
        [Inject] private ICommonAdventureFacade _facade;
        
        public override MapEntityValidationResult CanTrigger(int interactorId, float distance)
        {
            // Stays false when no commander is found for the id, so such an interactor goes on to
            // the distance and restriction checks like a human one.
            var aiMode = false;
            var commander = _facade.Commanders.Get(interactorId);
            if (commander != null)
            {
                var team = _facade.Teams.Get(commander.TeamId);
                if (team.AiMode != AiMode.None) aiMode = true;
            }

            // With Distance 1, a commander at 1.5 is ignored and movement proceeds. Any commander
            // whose team has an AI mode is also ignored, whatever its distance.
            if (aiMode || distance > OverridableData.Distance)
            {
                return new MapEntityValidationResult()
                {
                    Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                    ComponentType = GetType(),
                };
            }

            // Hint popups return IgnoreAndStop without consulting the restriction, so restrictions
            // set on them have no effect.
            if (MessageType == MessageType.HintPopup)
            {
                return new MapEntityValidationResult()
                {
                    Result = MapEntityValidationResult.ResultType.IgnoreAndStop, //This is a generic if statment just to skip the restrition controlls. If something changes this will need updating.
                    ComponentType = GetType(),
                };
            }

            // The restriction is checked against the entity's trigger stats, not its interaction
            // stats.
            return OverridableData.Restriction.CanInteract(interactorId, AdventureFacade, Entity.TriggerStats,
                GetType(), FactionLookup);
        }

        /// <summary>
        /// Read-only pass-throughs to the overridable data.
        /// </summary>
        public MessageType MessageType => OverridableData.MessageType;
        public CameraFocusPointIdentifier CameraFocusPointIdentifier => OverridableData.Camera;
        public string Header => OverridableData.Header;
        public string Message => OverridableData.Message;
        public string SoundKey => OverridableData.SoundKey;
    }

    public class ClientMessageTriggerComponent : CommonMessageTriggerComponent, IClientMapEntityComponent
    {
    }
}
