using Melbetra.Models;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// One vehicle category in the marketplace filter list: the category's data and whether it is
    /// ticked.
    /// </summary>
    public class CategorieMezziViewModel : ReactiveObject
    {
        private bool isSelected;

        public CategorieMezziViewModel(CategorieMezziModel categoria)
        {
            Id = categoria.Id;
            Summary = categoria.Summary;
            Example = categoria.Example;
        }

        /// <summary>
        /// The category id, sent to the server as the filter and also the name of its image.
        /// </summary>
        public string Id { get; }
        public string Summary { get; }
        public string Example { get; }

        public bool IsSelected
        {
            get => isSelected;
            set => this.RaiseAndSetIfChanged(ref isSelected, value);
        }
    }
}
