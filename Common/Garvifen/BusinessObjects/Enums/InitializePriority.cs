/*
 * The order in which the program initializes its IInitializable parts, lowest first.
 */
namespace Garvifen.BusinessObjects.Enums
{
    public enum InitializePriority
    {
        DevicesSearch
    }
}
