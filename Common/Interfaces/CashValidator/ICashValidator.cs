/*
 * The bill validator device.
 */
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator
{
    public interface ICashValidator
    {
        ValidatorState CurrentState { get; }
    }
}
