/*
 * Holds fixed string result codes: one success code and error codes for unknown failures,
 * unauthorized or forbidden requests, invalid input, missing or duplicate items, lacking credits
 * and disallowed operations.
 */
namespace Zalrator.Data.Helpers
{
    public static class ServiceCodes
    {
        public const string Success = "SUCCESS";
        public const string UnknownError = "ERROR_UNKNOWN";

        public const string Unauthorized = "ERROR_UNAUTHORIZED";
        public const string Forbidden = "ERROR_FORBIDDEN";

        public const string InvalidInput = "ERROR_INVALID_INPUT";
        public const string NotFound = "ERROR_NOT_FOUND";
        public const string Duplicate = "ERROR_DUPLICATE";
        public const string InsufficientCredits = "ERROR_CREDIT_LACK";
        public const string OperationNotAllowed = "ERROR_NOT_ALLOWED";
    }
}
