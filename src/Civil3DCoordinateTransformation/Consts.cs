/*
 * Empty static class Consts in this namespace; it declares no members.
 */
namespace BelretecCoordinateTransformation
{
    public static class Consts
    {
    }
}
