/*
 * Gateway helper: controllers post BuildBody's dictionary to Url() and read the gateway's form
 * reply through DecryptData, using the request host.
 */
using PaymentGateway.Models;
using System.Collections.Generic;
using System.Web.Mvc;

namespace PaymentGateway.Helper
{
    public interface ICcAvenueHelper
    {
        Dictionary<string, object> BuildBody(MakePaymentResponse request, string hostName);
        PaymentGatewayResponse DecryptData(FormCollection formCollection, string val, string hostName);
        string Url();
    }
}
