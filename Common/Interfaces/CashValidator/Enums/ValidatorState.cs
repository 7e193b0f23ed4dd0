/*
 * States of the bill validator; Removed means its cassette is taken out.
 */
namespace Interfaces.CashValidator.Enums
{
    public enum ValidatorState
    {
        Ready,
        Removed
    }
}
