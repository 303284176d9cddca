/*
 * A status and error text; in Status, Active, Completed and Success share one value.
 */
using Shared.Models.Enum;

namespace Shared.Models
{
    public class BaseResponse
    {
        public Status ResponseStatus { get; set; }
        public string ErrorMessage { get; set; }
    }
}
