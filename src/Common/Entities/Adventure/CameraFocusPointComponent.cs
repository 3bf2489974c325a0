/*
 * Defines a camera focus point that can be attached to a map entity. It carries a name, a focus
 * type, and panning and position settings edited per entity, plus a string-keyed identifier that
 * classifies a reference as no target, the wielder or a named point. The blueprint seeds only the
 * name and type. The common component reads every value straight from the overridable data, and
 * the client and server variants add no behaviour.
 */
using System;
using UnityEngine;
using Fennelia.Networking;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public struct CameraFocusPointIdentifier
    {
        public string reference;

        /// <summary>
        /// Null, empty or "none" give None, "wielder" gives Wielder, and any other string, such as
        /// a point name, gives Point. The comparisons are case-sensitive.
        /// </summary>
        public CameraFocusPointTargetType TargetType
        {
            get
            {
                if (reference == "none" || string.IsNullOrEmpty(reference))
                {
                    return CameraFocusPointTargetType.None;
                }

                if (reference == "wielder")
                {
                    return CameraFocusPointTargetType.Wielder;
                }

                return CameraFocusPointTargetType.Point;
            }
        }

        /// <summary>
        /// These factory values map back to None and Wielder through TargetType.
        /// </summary>
        public static CameraFocusPointIdentifier None => new()
        {
            reference = "none"
        };

        public static CameraFocusPointIdentifier Wielder => new()
        {
            reference = "wielder"
        };
    }

    public class CameraFocusPointComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField] private string _name;
        [SerializeField] private CameraFocusPointType _type;

        public override IMapEntityComponentOverridableData CreateOverridableData()
            => new CameraFocusPointComponentOverridableData {Name = _name, Type = _type};

        public override Type ServerComponentType => typeof(ServerCameraFocusPointComponent);
        public override Type ClientComponentType => typeof(ClientCameraFocusPointComponent);

        public override int Priority => 0;
    }

    [Serializable]
    public class CameraFocusPointComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/Identifier")]
        public string Name;

        [LevelEditor("LevelEditor/CameraFocusPointComponentOverridableData/Type")]
        public CameraFocusPointType Type;

        [LevelEditor("LevelEditor/CameraFocusPointComponentOverridableData/PanningOffset")]
        public Vector2 PanningOffset;

        [LevelEditor("LevelEditor/CameraFocusPointComponentOverridableData/PanningSpeed")]
        public float PanningSpeed;

        [LevelEditor("LevelEditor/CameraFocusPointComponentOverridableData/PositionOffset")]
        public Vector2 PositionOffset;
    }

    public abstract class CommonCameraFocusPointComponent : AbstractAdventureMapEntityComponent<
            CameraFocusPointComponentOverridableData, EmptyMapEntityComponentStaticData, ICameraFocusPointComponent>,
        ICameraFocusPointComponent
    {
        private float _panningSpeed;
        
        /// <summary>
        /// Each getter reads OverridableData on every call, so edits to that data show up
        /// immediately.
        /// </summary>
        public string Name => OverridableData.Name;
        public CameraFocusPointType CameraFocusPointType => OverridableData.Type;
        public Vector2 PanningOffset => OverridableData.PanningOffset;
        public Vector2 PositionOffset => OverridableData.PositionOffset;
        public float PanningSpeed => OverridableData.PanningSpeed;
    }

    public class ClientCameraFocusPointComponent : CommonCameraFocusPointComponent, IClientMapEntityComponent
    {
        
    }

    public class ServerCameraFocusPointComponent : CommonCameraFocusPointComponent, IServerMapEntityComponent
    {
        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }
    }
}
