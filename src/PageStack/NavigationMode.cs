/*
 * Two navigation states, Normal and Back, kept in Helper.NavigationType.
 */
namespace Dalvanex.PageStack
{
    public enum NavigationMode
    {
        Normal,
        Back
    }
}
