/*
 * Per-IP bad-request counts; MakePaymentController treats the insert's return value as the running
 * count.
 */
namespace PaymentGateway.Handler
{
    public interface IBadRequestCounter
    {
        int InsertBadRequest(string ipAddress);
        int GetBadRequestCount(string ipAddress);
    }
}
