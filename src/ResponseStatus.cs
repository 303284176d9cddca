/*
 * Holds an order status and reports true only when it equals "success", ignoring case.
 */
using Shared.Models;

public class ResponseStatus : BaseResponse
{
    public string OrderStatus { get; set; }

    public bool BoolOrderStatus => !string.IsNullOrEmpty(OrderStatus) && OrderStatus.ToLower() == "success";
}
