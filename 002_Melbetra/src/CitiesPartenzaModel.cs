namespace Melbetra
{
    /// <summary>
    /// A departure city offered by the tour search.
    /// </summary>
    public class CitiesPartenzaModel
    {
        public string City { get; set; }
    }
}
