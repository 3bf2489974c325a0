/*
 * Queues a request that sets the broken state of either the trigger's own map entity or a
 * referenced one.
 */
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class IsBrokenTriggerData
    {
        public bool BreakSelf;

        [LevelEditorHideIf(nameof(BreakSelf), true)]
        public IsBrokenReference Reference;
        public bool IsBroken;

        public void Trigger(TriggerEntityData triggerEntityData, TriggeredCommandsContainer commandsContainer)
        {
            // Without BreakSelf, the "NoReference" name means there is no target; with BreakSelf,
            // the reference is not consulted here.
            if (!BreakSelf && Reference.name == "NoReference")
            {
                return;
            }

            if (BreakSelf && triggerEntityData == null)
            {
                UnityEngine.Debug.LogWarning("Trying to break self, when no reference to a map entity exists!");
                return;
            }

            // MapEntityId is -1 unless breaking self, so the referenced target applies; Reference
            // is sent in both cases.
            var request = new IsBrokenCommand.Request()
            {
                Reference = Reference, MapEntityId = BreakSelf ? triggerEntityData.MapEntityId : -1, IsBroken = IsBroken
            };

            commandsContainer.QueueRequest(request);
        }
    }
}
