/*
 * Holds only a page identifier as a settable string.
 */
namespace SPA.Pages
{
    public class MasterPage
    {
        public string PageID { get; set; }
    }
}
