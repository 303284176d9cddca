/*
 * Sends a text message; PaymentResponseController sends each payment outcome summary through it
 * and ignores the returned flag.
 */
namespace PaymentGateway.Helper
{
    public interface IWhatsAppMessage
    {
        bool TriggerWhatsApp(string message);
    }
}
