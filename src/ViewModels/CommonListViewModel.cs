/*
 * Holds a single name for a list entry; the property raises no change notification.
 */
namespace IxbeZo.ViewModels
{
    public class CommonListViewModel
    {
        public string Name { get; set; }
    }
}
