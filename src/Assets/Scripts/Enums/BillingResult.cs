// Google Play billing response codes.
public enum BillingResult {
    BILLING_RESPONSE_RESULT_OK = 0,
    BILLING_RESPONSE_RESULT_USER_CANCELED = 1
}
