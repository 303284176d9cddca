namespace Shared.Models.Enum
{
    /// <summary>
    /// A found row is marked Active, a good decrypt Success, and callers test Completed: the three are one value.
    /// </summary>
    public enum Status
    {
        Inactive = 0,
        Active = 1,
        Completed = 1,
        Success = 1,
        Failed = 2,
        Rejected = 3
    }

    /// <summary>Compared with the int PaymentStatus of a payment request.</summary>
    public static class PaymentStatus
    {
        public const int Pending = 0;
        public const int Completed = 1;
        public const int Failed = 2;
    }

    /// <summary>Compared with the int PayVia of a payment request.</summary>
    public static class PayVia
    {
        public const int CommunityToCustomer = 1;
    }

    public enum PaymentVia
    {
        MisaVan = 2
    }

    public enum EmailType
    {
        LogExceptionEmail,
        EXCEPTION,
        INFO,
        ExceptionOccured
    }

    public enum SendEmailType
    {
        MerchantRedirectEmail,
        NormalRedirectEmail,
        CustomerGatewayReponse,
        MerchantGatewayReponse
    }

    public enum SoldBy
    {
        CcAvenue
    }

    public enum UserType
    {
        Admin,
        Merchant,
        Customer
    }
}
