/*
 * The outcome of a check or an install step: valid, or invalid with a message for the user.
 */
namespace SetupHelper.Service
{
    public class CheckResult
    {
        public static CheckResult Success => new CheckResult { IsValid = true };

        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }
    }
}
