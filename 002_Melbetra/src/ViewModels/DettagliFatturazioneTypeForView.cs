/*
 * An empty view model that adds nothing to its Nostromo.ViewModel base.
 */
using Melbetra.Interfaces;

namespace Melbetra.ViewModels
{
    public class DettagliFatturazioneTypeForView : Nostromo.ViewModel
    {
        public DettagliFatturazioneTypeForView()
        {

        }
    }
}
