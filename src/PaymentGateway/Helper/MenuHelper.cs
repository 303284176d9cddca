/*
 * Declares an empty helper class with no members or behavior.
 */
namespace PaymentGateway.Helper
{
    public class MenuHelper
    {
    }
}
