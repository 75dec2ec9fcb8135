/*
 * Extends IPageViewModel with an OnResume hook that returns a Task, so callers can await its work.
 */
using Nostromo.Interfaces;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IResumablePageViewModel : IPageViewModel
    {
        Task OnResume();
    }
}
