/*
 * Declares three static classes, CogoPointHandler, ProfileHandler and AlignmentHandler, none of
 * which has members.
 */
namespace BelretecCoordinateTransformation.EntityHandler
{
    public static class CogoPointHandler
    {
    }

    public static class ProfileHandler
    {
    }

    public static class AlignmentHandler
    {
    }
}
