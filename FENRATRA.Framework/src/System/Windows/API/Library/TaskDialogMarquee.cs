/*
 * Subclasses TaskDialogProgressBar without adding members; the empty constructor just chains to
 * the base one.
 */
namespace System.Windows.API.Library
{
    public class TaskDialogMarquee : TaskDialogProgressBar
    {
        public TaskDialogMarquee()
        {
        }
    }
}
