/*
 * Holds user-facing messages that end with a colon and a space, so a reference id can be appended.
 */
namespace PaymentGateway.Helper
{
    public class constants
    {
        internal const string NotAuthorizedMessage = "You are not authorized to perform payment, Contact your provider with reference Id: ";
        internal const string UnExpectedErrorMessage = "Please Contact your provider some exception Occurred, Share the reference Id: ";
    }
}
