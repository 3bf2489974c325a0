/*
 * Treats Interact and InteractAndStop as successful validation results; every other result type
 * counts as failure.
 */
namespace SongsOfConquest.Common.Entities
{
    public static class MapEntityValidationResultExtensions
    {
        public static bool IsSuccess(this MapEntityValidationResult.ResultType type)
        {
            return type == MapEntityValidationResult.ResultType.Interact ||
                   type == MapEntityValidationResult.ResultType.InteractAndStop;
        }
    }
}
