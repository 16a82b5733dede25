/*
 * Declares a view model with no members, so it carries no data.
 */
namespace Dalvanex.Model
{
    public class JournalEntriesViewModel
    {
    }
}
