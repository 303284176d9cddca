/*
 * End-to-end tests that drive a running site over HTTP through the Site base class's helpers. A
 * payment flow posts PayForm to PayMerchant, pulls the encrypted gateway request out of the
 * returned page with GatewayRequest, then posts a faked gateway reply with Callback. Each test
 * then checks the page, database rows through Scalar, sent mail through MailsTo, and the site log.
 * Fresh GUID email addresses keep one run's mail and rows apart from another's.
 */
using System;
using System.Linq;
using Xunit;

namespace PaymentGateway.Tests
{
    /// <summary>One short test a job, as a customer or the gateway drives the site.</summary>
    public class JobTests : Site
    {
        [Fact]
        public void HomePageShowsOnLocalhost()
        {
            var page = Get("/");
            Assert.Equal(200, page.Status);
            Assert.Contains("Payment Gateway", page.Body);
        }

        [Fact]
        public void MerchantPayPageShowsTheMerchantsFormOrInvalid()
        {
            var page = Get("/pay/demo");
            // The "demo" code must resolve to a merchant whose page shows "Demo Traders".
            Assert.Contains("Demo Traders", page.Body);
            var form = HiddenInputs(page.Body);
            Assert.Equal(MerchantId, form["AgentId"]);
            Assert.Equal(DealerId, form["Dealer"]);
            Assert.NotEmpty(form["DummyData"]);
            Assert.NotEmpty(form["__RequestVerificationToken"]);
            // An unknown code must give a page saying the code is not valid rather than an error.
            Assert.Contains("not valid", Get("/pay/nosuchcode").Body);
        }

        [Fact]
        public void PayingAMerchantPostsTheEncryptedRequestToTheGateway()
        {
            var form = PayForm("pay-" + Guid.NewGuid() + "@example.com");
            var page = Post("/MakePayment/PayMerchant", form);
            // The customer's email address must never reach the site log.
            Assert.DoesNotContain(form["EmailAddress"], SiteLog());
            // The returned page is a form that posts to the gateway's test endpoint.
            Assert.Contains("action=\"https://test.ccavenue.com/transaction/transaction.do?command=initiateTransaction\"", page.Body);
            var request = GatewayRequest(page);
            Assert.Equal(form["RequestId"], request["order_id"]);
            // The amount goes to the gateway with two decimals.
            Assert.Equal("150.00", request["amount"]);
            Assert.Equal("http://localhost:8080/PaymentResponse/Index", request["redirect_url"]);
            Assert.Equal(MerchantId, request["merchant_param1"]);
            Assert.Equal(form["RequestId"], request["merchant_param3"]);
            // The caller's IP travels in merchant_param4; the tests call from the local machine.
            Assert.Equal("127.0.0.1", request["merchant_param4"]);
            Assert.Equal(DealerId, request["merchant_param5"]);
            // merchant_param2 only has to parse as a GUID.
            Assert.True(Guid.TryParse(request["merchant_param2"], out _));
        }

        [Fact]
        public void PaymentRequestPageShowsAPendingRequestAndAPaidOne()
        {
            var pending = NewPaymentRequest();
            var page = Get($"/MakePayment/Initiate/{pending.profile}/{pending.request}");
            Assert.Contains("Ravi Kumar", page.Body);
            Assert.Equal(pending.request.ToString(), HiddenInputs(page.Body)["RequestId"]);

            var paid = NewPaymentRequest();
            // Pays the stored request and fakes a successful gateway reply, so the second view
            // shows the finished state.
            Callback(PayStoredRequest(paid), "Success");
            page = Get($"/MakePayment/Initiate/{paid.profile}/{paid.request}");
            Assert.Contains("Payment completed", page.Body);
            Assert.Contains("110012345", page.Body);
            // The stored PaymentUrl must be an absolute http or https link.
            Assert.Equal(1, Scalar<int>("SELECT COUNT(*) FROM TransactionRequest WHERE Id = @id AND PaymentUrl LIKE 'http%'", new { id = paid.request.ToString() }));
        }

        [Fact]
        public void PayingAStoredRequestPostsToTheGatewayAndItsCallbackEndsOnItsResult()
        {
            var ids = NewPaymentRequest();
            var request = PayStoredRequest(ids);
            Assert.Equal(ids.request.ToString(), request["order_id"]);
            Assert.Equal("250.00", request["amount"]);
            Assert.Equal(ids.profile.ToString(), request["merchant_param1"]);

            var result = Callback(request, "Success");
            Assert.Equal(200, result.Status);
            Assert.Contains("Payment completed", result.Body);
            Assert.Contains("110012345", result.Body);
            // 1 is PaymentStatus.Completed.
            Assert.Equal(1, Scalar<int>("SELECT PaymentStatus FROM TransactionRequest WHERE Id = @id", new { id = ids.request.ToString() }));
            // A count of 0 means the callback's response row was stored with no validation errors.
            Assert.Equal(0, Scalar<int>("SELECT ValidationErrorCount FROM CcAvenueResponse WHERE order_id = @id", new { id = ids.request.ToString() }));
        }

        [Fact]
        public void GatewayCallbackForASuccessfulPaymentCompletesTheOrderAndMailsEveryone()
        {
            var email = "success-" + Guid.NewGuid() + "@example.com";
            var request = GatewayRequest(Post("/MakePayment/PayMerchant", PayForm(email)));
            var page = Callback(request, "Success");
            Assert.Contains("Payment completed", page.Body);
            Assert.Contains("http://127.0.0.1:8090/", page.Body);
            Assert.Equal(1, Scalar<int>("SELECT PaymentStatus FROM TransactionRequest WHERE Id = @id", new { id = request["order_id"] }));
            Assert.Equal("Success", Scalar<string>("SELECT order_status FROM CcAvenueResponse WHERE order_id = @id", new { id = request["order_id"] }));
            var customerMail = Assert.Single(MailsTo(email));
            Assert.Contains("Payment Successfully", customerMail);
            Assert.Contains(request["order_id"], customerMail);
            Assert.Contains(MailsTo("merchant@example.com"), mail => mail.Contains(request["order_id"]));
            // RunAsync HTML-encodes its message, so the arrow may arrive as "-&gt;".
            Assert.Contains(MailsTo("admin@localhost"), mail => mail.Contains("PaymentResponse-&gt;Success") || mail.Contains("PaymentResponse->Success") && mail.Contains(email));
        }

        [Fact]
        public void GatewayCallbackForAFailedPaymentShowsItFailed()
        {
            var email = "failure-" + Guid.NewGuid() + "@example.com";
            var request = GatewayRequest(Post("/MakePayment/PayMerchant", PayForm(email)));
            // changes overrides a field of the faked reply, here the failure message that the page
            // must show.
            var page = Callback(request, "Failure", changes: "failure_message=Declined by bank");
            Assert.Contains("Payment failed", page.Body);
            Assert.Contains("Declined by bank", page.Body);
            // 2 is PaymentStatus.Failed.
            Assert.Equal(2, Scalar<int>("SELECT PaymentStatus FROM TransactionRequest WHERE Id = @id", new { id = request["order_id"] }));
            // Assert.Single requires exactly one mail to the customer.
            Assert.Contains("Payment Failed", Assert.Single(MailsTo(email)));
        }

        [Fact]
        public void ErrorPagesAnswer()
        {
            // Each path must answer 200 to a plain GET, including the gateway's response endpoint
            // called with no gateway data.
            foreach (var path in new[] { "/ErrorHandler", "/ErrorHandler/UnAuthorized", "/ErrorHandler/NotFound", "/MakePayment", "/PaymentResponse/Index" })
            {
                var page = Get(path);
                // Passing the path as the message names the failing page.
                Assert.True(page.Status == 200, path);
            }
            Assert.Contains("not authorized", Get("/ErrorHandler/UnAuthorized").Body);
        }

        [Fact]
        public void StaticPagesAnswer()
        {
            // Each pair is a path and a heading its page must contain.
            var pages = new[] { ("/AboutUs", "About us"), ("/AboutUs/Privacy", "Privacy policy"), ("/AboutUs/TermsAndConditions", "Terms and conditions"), ("/ContactUs", "Contact us"), ("/Team", "Our team") };
            foreach (var (path, heading) in pages)
            {
                var page = Get(path);
                Assert.Equal(200, page.Status);
                Assert.Contains(heading, page.Body);
            }
        }
    }
}
