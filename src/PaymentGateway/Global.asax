<%@ Application Codebehind="Global.asax.cs" Inherits="PaymentGateway.MvcApplication" Language="C#" %>
