/*
 * Holds local search criteria; a null flag means it is unset, while AllItems starts true and
 * TraceStatus is a single string.
 */
namespace FenleBex.Dto
{
    public class LocalSearch
    {
        public string SearchText { get; set; }
        public string LabelId { get; set; }
        public bool? WithImage { get; set; } = null;
        public bool? WithoutImage { get; set; } = null;
        public bool? AllItems { get; set; } = true;
        public bool? Reviewed { get; set; } = null;
        public bool? Favorite { get; set; } = null;
        public string TraceStatus { get; set; }
    }
}
