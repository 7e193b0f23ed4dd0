/*
 * States of a POS terminal operation, in their order.
 */
namespace Interfaces.PosTerminal.Enums
{
    public enum PosOperationStatus
    {
        Idle,
        WaitingCard,
        PinEntry,
        Authorizing,
        CardRemoved,
        Aborting
    }
}
