/*
 * Empty static class Resource in IxteNor.Resources, with no members.
 */
namespace IxteNor.Resources
{
    public static class Resource
    {
    }
}
