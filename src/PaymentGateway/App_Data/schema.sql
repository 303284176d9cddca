-- MariaDB schema of the payment gateway: its tables, the stored procedures that DbCalls calls, and sample rows.
-- Procedure parameters shadow column names in MariaDB, so every column is written with its table's alias.
CREATE DATABASE IF NOT EXISTS PaymentGateway;
USE PaymentGateway;

DROP TABLE IF EXISTS Merchant, CcAvenueApiDetails, TransactionRequest, CcAvenueResponse, AuditTB;

CREATE TABLE Merchant (
  AgentId CHAR(36) PRIMARY KEY,
  AgentCode VARCHAR(64) NOT NULL,
  WebsiteFor VARCHAR(255) NOT NULL,
  CompanyName VARCHAR(255),
  City VARCHAR(100),
  State VARCHAR(100),
  MerchantContactNumber VARCHAR(20),
  MerchantEmailAddress VARCHAR(255),
  UNIQUE (AgentCode, WebsiteFor)
);

CREATE TABLE CcAvenueApiDetails (
  Site VARCHAR(255) PRIMARY KEY,
  AccessCode VARCHAR(64) NOT NULL,
  MerchantId VARCHAR(64) NOT NULL,
  WorkingKey VARCHAR(64) NOT NULL,
  SuccessRedirectUrl VARCHAR(512) NOT NULL,
  ErrorRedirectUrl VARCHAR(512) NOT NULL
);

-- A payment request: one stored for a customer (PayVia 1, community to customer) or one recorded by a merchant's pay page.
CREATE TABLE TransactionRequest (
  Id CHAR(36) PRIMARY KEY,
  ProfileId CHAR(36) NOT NULL,
  Dealer CHAR(36),
  Amount DECIMAL(18,2) NOT NULL,
  PaymentStatus INT NOT NULL DEFAULT 0,
  PayVia INT NOT NULL,
  FirstName VARCHAR(100),
  LastName VARCHAR(100),
  EmailAddress VARCHAR(255),
  MobileNumber VARCHAR(20),
  Location VARCHAR(100),
  IpAddress VARCHAR(64),
  RequestedOn VARCHAR(64),
  PaymentUrl VARCHAR(512),
  CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE CcAvenueResponse (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  order_id VARCHAR(64), tracking_id VARCHAR(64), bank_ref_no VARCHAR(64), order_status VARCHAR(32),
  failure_message VARCHAR(512), payment_mode VARCHAR(64), card_name VARCHAR(64), status_code VARCHAR(32),
  status_message VARCHAR(512), currency VARCHAR(8), amount DECIMAL(18,2), mer_amount DECIMAL(18,2), discount_value DECIMAL(18,2),
  billing_name VARCHAR(255), merchant_param1 CHAR(36), merchant_param2 CHAR(36), merchant_param3 CHAR(36),
  merchant_param4 VARCHAR(64), merchant_param5 CHAR(36), offer_type VARCHAR(64), offer_code VARCHAR(64), vault VARCHAR(8),
  eci_value VARCHAR(16), retry VARCHAR(8), response_code VARCHAR(16), trans_date VARCHAR(32), bin_country VARCHAR(64),
  orderNo CHAR(36), OrderIdInResponse VARCHAR(64), IsApprovedByValidated BOOLEAN NOT NULL, ValidationErrorCount INT NOT NULL,
  CreatedOn DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE AuditTB (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY,
  UserID VARCHAR(64), SessionID VARCHAR(64), IPAddress VARCHAR(64), PageAccessed VARCHAR(2048), RequestedOn DATETIME,
  ControllerName VARCHAR(128), ActionName VARCHAR(128), BodyData LONGTEXT, Headers TEXT, ThreatScore INT NOT NULL DEFAULT 0
);

DROP PROCEDURE IF EXISTS GetCcAvenueApiDetailsBySite;
DROP PROCEDURE IF EXISTS GetPayByMerchantCode;
DROP PROCEDURE IF EXISTS GetTransactionByIdAndUserId;
DROP PROCEDURE IF EXISTS GetUserProfileDetialsViaPayNow;
DROP PROCEDURE IF EXISTS InsertCCAvenueReponse;
DROP PROCEDURE IF EXISTS GetCcAvenueResponse;
DROP PROCEDURE IF EXISTS UpdatePaymentURL;

DELIMITER //

CREATE PROCEDURE GetCcAvenueApiDetailsBySite(IN Site VARCHAR(255))
BEGIN
  SELECT a.AccessCode, a.MerchantId, a.WorkingKey, a.SuccessRedirectUrl, a.ErrorRedirectUrl
  FROM CcAvenueApiDetails a WHERE a.Site = Site;
END //

CREATE PROCEDURE GetPayByMerchantCode(IN AgentCode VARCHAR(64), IN WebsiteFor VARCHAR(255))
BEGIN
  SELECT m.AgentId, m.AgentCode, m.CompanyName, m.City, m.State, m.MerchantContactNumber, m.MerchantEmailAddress
  FROM Merchant m WHERE m.AgentCode = AgentCode AND m.WebsiteFor = WebsiteFor;
END //

CREATE PROCEDURE GetTransactionByIdAndUserId(IN Id CHAR(36), IN ProfileId CHAR(36))
BEGIN
  SELECT t.Id AS RequestId, t.ProfileId AS UserId, t.Dealer, t.Amount, t.PaymentStatus, t.PayVia, t.FirstName, t.LastName,
         t.EmailAddress, t.MobileNumber, t.CreatedOn AS RequestOn
  FROM TransactionRequest t WHERE t.Id = Id AND t.ProfileId = ProfileId;
END //

-- Records the payment made on a merchant's pay page and returns that merchant.
CREATE PROCEDURE GetUserProfileDetialsViaPayNow(IN MobNo VARCHAR(20), IN EmailAddress VARCHAR(255), IN FirstName VARCHAR(100),
  IN LastName VARCHAR(100), IN Location VARCHAR(100), IN RequestedOn VARCHAR(64), IN IpAddress VARCHAR(64),
  IN PaymentUrl VARCHAR(512), IN TranxReqId CHAR(36), IN Amount DECIMAL(18,2), IN status INT, IN profileId CHAR(36))
BEGIN
  INSERT INTO TransactionRequest (Id, ProfileId, Amount, PaymentStatus, PayVia, FirstName, LastName, EmailAddress, MobileNumber,
    Location, IpAddress, RequestedOn, PaymentUrl)
  VALUES (TranxReqId, profileId, Amount, status, 2, FirstName, LastName, EmailAddress, MobNo, Location, IpAddress, RequestedOn, PaymentUrl);
  SELECT m.AgentId, m.AgentCode, m.CompanyName, m.City, m.State, m.MerchantContactNumber, m.MerchantEmailAddress
  FROM Merchant m WHERE m.AgentId = profileId;
END //

-- The status row shown to the customer for one stored gateway answer.
CREATE PROCEDURE GetCcAvenueResponse(IN UserId CHAR(36), IN TransactionId CHAR(36))
BEGIN
  SELECT COALESCE(NULLIF(CONCAT_WS(' ', t.FirstName, t.LastName), ''), r.billing_name) AS Name, CAST(r.amount AS CHAR) AS Amount,
         r.order_id AS TranxId, r.tracking_id AS TrackingId, r.bank_ref_no AS BankRefId, r.trans_date AS TranxDate,
         CAST(t.CreatedOn AS CHAR) AS ReqTranxDate, r.failure_message AS FailureMessage, r.payment_mode AS PaymentMode,
         r.card_name AS CardName, r.merchant_param1 AS Param1, r.merchant_param2 AS Param2, r.merchant_param3 AS Param3,
         r.merchant_param4 AS Param4, r.merchant_param5 AS Param5, r.IsApprovedByValidated, t.PaymentStatus AS TransactionStatus,
         t.PaymentUrl AS ShortUrl, r.order_status AS OrderStatus
  FROM CcAvenueResponse r LEFT JOIN TransactionRequest t ON t.Id = r.order_id
  WHERE r.order_id = TransactionId AND r.merchant_param1 = UserId
  ORDER BY r.Id DESC LIMIT 1;
END //

-- Stores the gateway's answer, marks the transaction completed (1) or failed (2), and returns its status row.
CREATE PROCEDURE InsertCCAvenueReponse(IN order_id VARCHAR(64), IN tracking_id VARCHAR(64), IN bank_ref_no VARCHAR(64),
  IN order_status VARCHAR(32), IN failure_message VARCHAR(512), IN payment_mode VARCHAR(64), IN card_name VARCHAR(64),
  IN status_code VARCHAR(32), IN status_message VARCHAR(512), IN currency VARCHAR(8), IN billing_name VARCHAR(255),
  IN merchant_param4 VARCHAR(64), IN offer_type VARCHAR(64), IN offer_code VARCHAR(64), IN vault VARCHAR(8), IN eci_value VARCHAR(16),
  IN retry VARCHAR(8), IN response_code VARCHAR(16), IN trans_date VARCHAR(32), IN bin_country VARCHAR(64), IN Id CHAR(36),
  IN merchant_param1 CHAR(36), IN merchant_param2 CHAR(36), IN merchant_param3 CHAR(36), IN merchant_param5 CHAR(36), IN orderNo CHAR(36),
  IN amount DECIMAL(18,2), IN mer_amount DECIMAL(18,2), IN discount_value DECIMAL(18,2), IN OrderIdInResponse VARCHAR(64),
  IN IsApprovedByValidated BOOLEAN, IN ValidationErrorCount INT)
BEGIN
  INSERT INTO CcAvenueResponse (order_id, tracking_id, bank_ref_no, order_status, failure_message, payment_mode, card_name, status_code,
    status_message, currency, amount, mer_amount, discount_value, billing_name, merchant_param1, merchant_param2, merchant_param3,
    merchant_param4, merchant_param5, offer_type, offer_code, vault, eci_value, retry, response_code, trans_date, bin_country, orderNo,
    OrderIdInResponse, IsApprovedByValidated, ValidationErrorCount)
  VALUES (order_id, tracking_id, bank_ref_no, order_status, failure_message, payment_mode, card_name, status_code, status_message,
    currency, amount, mer_amount, discount_value, billing_name, merchant_param1, merchant_param2, merchant_param3, merchant_param4,
    merchant_param5, offer_type, offer_code, vault, eci_value, retry, response_code, trans_date, bin_country, orderNo,
    OrderIdInResponse, IsApprovedByValidated, ValidationErrorCount);
  UPDATE TransactionRequest t
  SET t.PaymentStatus = IF(order_status = 'Success' AND IsApprovedByValidated AND ValidationErrorCount = 0, 1, 2)
  WHERE t.Id = order_id;
  CALL GetCcAvenueResponse(merchant_param1, order_id);
END //

CREATE PROCEDURE UpdatePaymentURL(IN Id CHAR(36), IN link VARCHAR(512))
BEGIN
  UPDATE TransactionRequest t SET t.PaymentUrl = link WHERE t.Id = Id;
END //

DELIMITER ;

INSERT INTO Merchant VALUES ('6f1c2b7e-3d4a-4c5b-8e9f-0a1b2c3d4e5f', 'demo', 'www.misavan.online', 'Demo Traders', 'Chennai', 'Tamil Nadu',
  '9000000001', 'merchant@example.com');
INSERT INTO CcAvenueApiDetails VALUES ('localhost', 'AVDEMO00TEST00', '123456', '0123456789ABCDEF0123456789ABCDEF',
  'http://localhost:8080/PaymentResponse/Index', 'http://localhost:8080/PaymentResponse/Failed');
INSERT INTO TransactionRequest (Id, ProfileId, Dealer, Amount, PaymentStatus, PayVia, FirstName, LastName, EmailAddress, MobileNumber)
VALUES ('8b3d5f7a-1c2e-4d6f-9a8b-7c6d5e4f3a2b', '2e4f6a8c-0b1d-4e3f-a5c7-9e1b3d5f7a9c', 'c0ffee00-1234-4abc-8def-0123456789ab',
  250.00, 0, 1, 'Ravi', 'Kumar', 'ravi@example.com', '9000000002');
