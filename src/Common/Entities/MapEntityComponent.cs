/*
 * Provides empty placeholder data types and a generic base class for map entity components.
 * AbstractMapEntityComponent keeps the static data and priority passed to Setup. It fetches its
 * overridable data from the injected entity the first time that data is read. It gives every hook
 * a default: no visit, no details, zero interaction cost, and IgnoreAndProceed for interact,
 * select and trigger checks. Subclasses override only the hooks they need.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities
{
    [System.Serializable]
    public class EmptyMapEntityResult : IMapEntityResult{}

    public class EmptyMapEntityComponentOverridableData : IMapEntityComponentOverridableData
    {
        
    }

    public abstract class AbstractMapEntityComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// By default no field changes are reported, given as an empty array rather than null.
        /// </summary>
        public virtual void OnPopulated(out MapEntityFormatComponentFieldChangeSet[] changeSet)
        {
            changeSet = System.Array.Empty<MapEntityFormatComponentFieldChangeSet>();
        }
    }

    public abstract class AbstractCustomJsonOverridableData : IMapEntityComponentOverridableData
    {
        public abstract string GetJson();
    }

    public class EmptyMapEntityComponentStaticData : IMapEntityComponentStaticData
    {
        
    }
    
    /// <summary>
    /// T is the overridable data type, T2 the static data type, and T3 the type reported by
    /// CommonComponentType.
    /// </summary>
    public abstract class AbstractMapEntityComponent<T, T2, T3> : IMapEntityComponent, System.IDisposable, IClientMapEntityComponent
        where T : class, IMapEntityComponentOverridableData
        where T2 : class, IMapEntityComponentStaticData 
        where T3 : IMapEntityComponent
    {
        private T _cachedOverridableData;
        /// <summary>
        /// Stored as the interface and cast each time StaticData is read, so a mismatched type
        /// makes StaticData return null instead of failing in Setup.
        /// </summary>
        private IMapEntityComponentStaticData _cachedStaticData;

        [Inject]
        protected IMapEntity Entity { get; }

        public virtual string GetNameKey() => null;

        public System.Type CommonComponentType => typeof(T3);

        /// <summary>
        /// Must run before StaticData or Priority are read; until then StaticData is null and
        /// Priority is 0.
        /// </summary>
        public void Setup(IMapEntityComponentStaticData staticData, int priority)
        {
            _cachedStaticData = staticData;
            Priority = priority;
        }

        public virtual void Initialize()
        {
            
        }

        public virtual void LateInitialize()
        {
            
        }

        public virtual void Dispose()
        {
            
        }
        
        /// <summary>
        /// Fetched from the entity on first read and then cached. If the entity returns null, ??=
        /// tries again on the next read. Entity must already be injected.
        /// </summary>
        protected T OverridableData => _cachedOverridableData ??= Entity.GetComponentOverridableData<T>();

        protected T2 StaticData => _cachedStaticData as T2;

        public int Priority { get; private set; }

        public virtual bool DidVisit(int interactorId) => false;

        public virtual IDetails GetDidVisitDetails(int interactorId) => null;

        public virtual IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload) => null;
        
        public virtual float GetInteractionCost(int interactorId) => 0;
        
        /// <summary>
        /// IgnoreAndProceed lets a component that does not override this stay out of the decision;
        /// ComponentType reports the runtime subclass.
        /// </summary>
        public virtual MapEntityValidationResult CanInteract(int interactorId)
        {
            return new MapEntityValidationResult()
            {
                Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                ComponentType = this.GetType(),
                LocalizationKey = null
            };
        }

        public virtual bool IsActive()
        {
            return true;
        }

        public virtual MapEntityValidationResult CanSelect(int teamId)
        {
            return new MapEntityValidationResult()
            {
                Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                ComponentType = this.GetType(),
                LocalizationKey = null
            };
        }

        public virtual MapEntityValidationResult CanTrigger(int interactorId, float distance)
        {
            return new MapEntityValidationResult()
            {
                Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                ComponentType = this.GetType(),
                LocalizationKey = null
            };
        }

        public virtual void Interact(int interactorId, Vector2Int interactionPoint) { }

        public virtual void Select(int teamId) { }
    }
}
