/*
 * A part that the program initializes at its start, in InitPriority order, and uninitializes at
 * its end.
 */
using Garvifen.BusinessObjects.Enums;

namespace Interfaces
{
    public interface IInitializable
    {
        InitializePriority InitPriority { get; }
        bool Initialize();
        void Uninitialize();
    }
}
