/*
 * Exercises the payment site's rules end to end with Site's helpers. Callback tests fake the
 * gateway's reply to a sent order, form tests alter the customer's pay form, and guard tests drop
 * required fields or repeat bad posts from one address. PartTests calls DbCalls, EncryptDecrypt
 * and the dictionary-to-model helper directly, outside Site.
 */
using PaymentGateway.Models;
using PaymentGateway.Repository;
using Shared.Helper;
using Shared.Models.Enum;
using System;
using System.Collections.Generic;
using Xunit;

namespace PaymentGateway.Tests
{
    /// <summary>The gateway's callback is believed only when it matches the order that was sent.</summary>
    public class CallbackValidationTests : Site
    {
        /// <summary>
        /// Posts a new pay form under a unique email and returns the decrypted gateway request, so
        /// no two tests share an order.
        /// </summary>
        private Dictionary<string, string> SentRequest() => GatewayRequest(Post("/MakePayment/PayMerchant", PayForm("rule-" + Guid.NewGuid() + "@example.com")));

        [Fact]
        public void AnotherAmountFailsTheOrder()
        {
            var request = SentRequest();
            // The request came from a form with Amount 150.00; the answer echoes the rest of it
            // but claims 1.00, which no longer matches.
            var page = Callback(request, "Success", changes: "amount=1.00");
            Assert.Contains("Payment failed", page.Body);
            // The mismatch is counted once on the stored response, and no TransactionRequest row
            // for the order has PaymentStatus 1.
            Assert.Equal(1, Scalar<int>("SELECT ValidationErrorCount FROM CcAvenueResponse WHERE order_id = @id", new { id = request["order_id"] }));
            Assert.Equal(0, Scalar<int>("SELECT COUNT(*) FROM TransactionRequest WHERE Id = @id AND PaymentStatus = 1", new { id = request["order_id"] }));
        }

        [Fact]
        public void AnotherAmountFailsAStoredRequestAndItsPageThenShowsItFailed()
        {
            // This order is a row inserted straight into TransactionRequest and paid through its
            // Initiate page.
            var ids = NewPaymentRequest();
            var page = Callback(PayStoredRequest(ids), "Success", changes: "amount=1.00");
            Assert.Contains("Payment failed", page.Body);
            // The failed callback moves the row from 0 to 2, and the Initiate page read afterwards
            // reports the failure.
            Assert.Equal(2, Scalar<int>("SELECT PaymentStatus FROM TransactionRequest WHERE Id = @id", new { id = ids.request.ToString() }));
            Assert.Contains("Payment failed", Get($"/MakePayment/Initiate/{ids.profile}/{ids.request}").Body);
        }

        [Fact]
        public void AnOrderNoOtherThanTheOrderIdFailsTheOrder()
        {
            var request = SentRequest();
            // The order_id inside the answer still matches; only the orderNo posted beside encResp
            // differs.
            var page = Callback(request, "Success", orderNo: Guid.NewGuid().ToString());
            Assert.Contains("Payment failed", page.Body);
            Assert.False(Scalar<bool>("SELECT IsApprovedByValidated FROM CcAvenueResponse WHERE order_id = @id", new { id = request["order_id"] }));
        }

        [Fact]
        public void ACallbackWithoutRefererIsRefused()
        {
            var request = SentRequest();
            // Without a referer the callback is redirected before anything is stored for the
            // order.
            var page = Callback(request, "Success", referer: null);
            Assert.Equal("/ErrorHandler/UnAuthorized", page.Location);
            Assert.Equal(0, Scalar<int>("SELECT COUNT(*) FROM CcAvenueResponse WHERE order_id = @id", new { id = request["order_id"] }));
        }

        [Fact]
        public void AnAnswerThatDoesNotDecryptShowsThePaymentFailed()
        {
            var orderNo = Guid.NewGuid().ToString();
            // This encResp was never encrypted with WorkingKey; the site still answers with the
            // failure page and stores nothing under the orderNo.
            var page = Post("/PaymentResponse/Index", new Dictionary<string, string> { ["encResp"] = "00ff00ff", ["orderNo"] = orderNo });
            Assert.Contains("Payment failed", page.Body);
            Assert.Equal(0, Scalar<int>("SELECT COUNT(*) FROM CcAvenueResponse WHERE OrderIdInResponse = @orderNo", new { orderNo }));
        }
    }

    /// <summary>PerformBasicValidation: a payment post goes on only with the page's own, unused, untouched form.</summary>
    public class BasicValidationTests : Site
    {
        [Theory]
        [InlineData("Check1=robot")]
        [InlineData("AgreeCheckBox")]
        public void ATrapFieldOrNoAgreementStopsThePayment(string change)
        {
            // Each case makes one change to an otherwise valid form: the first fills a trap field,
            // the second drops the agreement, since a bare key removes it.
            var page = Post("/MakePayment/PayMerchant", PayForm("trap@example.com", change));
            Assert.StartsWith("/MakePayment", page.Location);
            Assert.DoesNotContain("encRequest", page.Body);
            // The page redirected to shows a reference id in GUID form, 36 characters of hex
            // digits and dashes.
            Assert.Matches("Contact your provider with reference Id: [0-9a-f-]{36}", Get(page.Location).Body);
        }

        [Fact]
        public void DummyDataMadeForAnotherRequestStopsThePayment()
        {
            // RequestId is set to a GUID the page never issued, which alone stops the payment.
            var page = Post("/MakePayment/PayMerchant", PayForm("other@example.com", "RequestId=" + Guid.NewGuid()));
            Assert.StartsWith("/MakePayment", page.Location);
        }

        [Fact]
        public void AFormCanBeUsedOnce()
        {
            // The same dictionary, token and hidden fields included, is posted twice; only the
            // first post reaches the gateway form.
            var form = PayForm("once@example.com");
            Assert.Contains("encRequest", Post("/MakePayment/PayMerchant", form).Body);
            var again = Post("/MakePayment/PayMerchant", form);
            Assert.StartsWith("/MakePayment", again.Location);
        }
    }

    /// <summary>The filters that guard the payment posts, and the ban on an address that makes too many bad requests.</summary>
    public class GuardTests : Site, IDisposable
    {
        [Fact]
        public void APaymentPostWithoutTheAntiForgeryTokenIsAuditedAndRefused()
        {
            // Audit rows pile up across tests, so the count is compared with its value before the
            // post.
            var before = Scalar<int>("SELECT COUNT(*) FROM AuditTB WHERE ThreatScore = 10", null);
            var email = "forged-" + Guid.NewGuid() + "@example.com";
            var page = Post("/MakePayment/PayMerchant", PayForm(email, "__RequestVerificationToken"));
            Assert.StartsWith("/ErrorHandler", page.Location);
            Assert.Equal(before + 1, Scalar<int>("SELECT COUNT(*) FROM AuditTB WHERE ThreatScore = 10", null));
            // The newest such row stores the request body, while the site log stays free of the
            // customer's email.
            Assert.StartsWith("[\"Request\"]{", Scalar<string>("SELECT BodyData FROM AuditTB WHERE ThreatScore = 10 ORDER BY Id DESC LIMIT 1", null));
            Assert.DoesNotContain(email, SiteLog());
        }

        [Fact]
        public void APaymentPostMissingASecureHiddenInputIsRefused()
        {
            var page = Post("/MakePayment/PayMerchant", PayForm("hidden@example.com", "AgentCode"));
            Assert.Equal("/ErrorHandler/UnAuthorized", page.Location);
        }

        [Fact]
        public void AnAddressIsBannedAfterMaxBadIpCountBadRequests()
        {
            // Every post here carries one forwarded address, and a form with a single junk field
            // counts as a bad request.
            browser.DefaultRequestHeaders.Add("X-Forwarded-For", "10.1.2.3");
            for (int i = 0; i < 4; i++)
            {
                Post("/MakePayment/PayMerchant", new Dictionary<string, string> { ["x"] = "1" });
            }
            // Four bad posts leave the site reachable; the fifth makes the next GET redirect to
            // UnAuthorized.
            Assert.Equal(200, Get("/").Status);
            Post("/MakePayment/PayMerchant", new Dictionary<string, string> { ["x"] = "1" });
            Assert.Equal("/ErrorHandler/UnAuthorized", Get("/").Location);
            ResetBadRequests();
            Assert.Equal(200, Get("/").Status);
        }

        /// <summary>
        /// xUnit disposes each instance after its test, so a ban left by a failed assertion does
        /// not outlive it.
        /// </summary>
        public void Dispose() => ResetBadRequests();
    }

    /// <summary>The parts the jobs rest on, called directly.</summary>
    public class PartTests
    {
        [Fact]
        public void DbCallsMarksAFoundRowCompletedAndAMissWithItsMessage()
        {
            // These fixed ids must name a row already in the database; the lookup reads Amount and
            // PayVia from it and marks it Completed.
            var dbCalls = new DbCalls();
            var found = dbCalls.GetPaymentRequest(new MakePaymentRequest { UserProfileId = Guid.Parse("2e4f6a8c-0b1d-4e3f-a5c7-9e1b3d5f7a9c"), TransactionRequestId = Guid.Parse("8b3d5f7a-1c2e-4d6f-9a8b-7c6d5e4f3a2b") });
            Assert.Equal(Status.Completed, found.ResponseStatus);
            Assert.Equal(250.00m, found.Amount);
            Assert.Equal(PayVia.CommunityToCustomer, found.PayVia);
            // The same request id under a new profile misses, so a match needs both ids.
            var missed = dbCalls.GetPaymentRequest(new MakePaymentRequest { UserProfileId = Guid.NewGuid(), TransactionRequestId = Guid.Parse("8b3d5f7a-1c2e-4d6f-9a8b-7c6d5e4f3a2b") });
            Assert.NotEqual(Status.Completed, missed.ResponseStatus);
            Assert.Equal("No Matching Transction Request Raised for User", missed.ErrorMessage);
        }

        [Fact]
        public void EncryptDecryptGivesNullForTextMadeUnderAnotherKey()
        {
            var crypto = new EncryptDecrypt();
            var text = crypto.EncryptString("key-one", new MakePaymentResponse { Amount = 12.5m });
            // Decrypt under the wrong key must give null rather than throw.
            Assert.Equal(12.5m, crypto.Decrypt<MakePaymentResponse>("key-one", text).Amount);
            Assert.Null(crypto.Decrypt<MakePaymentResponse>("key-two", text));
        }

        public class Person
        {
            public string Name { get; set; }
            public string City { get; set; }
        }

        [Fact]
        public void TransformMeToModelFillsStringPropertiesFromADictionary()
        {
            // Other has no matching property and is ignored; City has no key and stays null.
            var person = WelriFen.Data.Fun.TransformMeToModel<Person>(new Dictionary<string, string> { ["Name"] = "Asha", ["Other"] = "x" });
            Assert.Equal("Asha", person.Name);
            Assert.Null(person.City);
        }
    }
}
