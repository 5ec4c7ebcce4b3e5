/*
 * Adds nothing to BaseUserObjectHasTag and gives survey tags their own type.
 */
namespace MelbeTo.Common.Entities
{
    public class UserSurveyHasTag : BaseUserObjectHasTag
    {
    }
}
