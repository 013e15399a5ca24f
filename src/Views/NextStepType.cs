/*
 * Which button the Warning screen offers: Continue to the next screen, or Cancel setup.
 */
namespace SetupHelper.Views
{
    public enum NextStepType
    {
        Continue,
        Cancel
    }
}
