/*
 * One autocomplete suggestion: component type id, names, and a count shown when above zero.
 */
namespace Bedrock.Autocomplete
{
    internal class AutocompleteSuggestion
    {
        public string TypeId { get; set; }
        public string Name { get; set; }
        public string? Category { get; set; }
        public string? Subcategory { get; set; }
        public int Count { get; set; }
    }
}
