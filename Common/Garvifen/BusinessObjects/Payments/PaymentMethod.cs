/*
 * How a payment is made, and how its customer is notified of it.
 */
namespace Garvifen.BusinessObjects.Payments
{
    public enum PaymentMethod
    {
        Card,
        SmsConfirmed
    }

    public enum NotificationType
    {
        Email,
        Sms
    }
}
