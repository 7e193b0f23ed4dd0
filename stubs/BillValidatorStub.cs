/*
 * Stand-in for the bill validator, a device not rebuilt here: its state is whatever was set,
 * Removed while its cassette is out.
 */
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;

namespace Stubs
{
    public class BillValidatorStub : ICashValidator
    {
        public ValidatorState CurrentState { get; set; } = ValidatorState.Ready;
    }
}
