/*
 * Empty static class GlobalVar; it declares no members.
 */
namespace IxteNor
{
    public static class GlobalVar
    {
    }
}
