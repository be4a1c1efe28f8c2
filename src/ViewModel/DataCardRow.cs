using FenleBex.Util;
using System.Collections.Generic;

namespace FenleBex.ViewModel
{
    /// <summary>
    /// One record as a row of DataCardListPage. The display strings are filled before the rows are
    /// bound, so only Selected changes afterwards, and only from the grid's tick box.
    /// </summary>
    public class DataCardRow
    {
        public bool Selected { get; set; }
        public string DataCardId { get; set; }
        public string ProjectId { get; set; }
        public bool HasImage { get; set; }

        /// <summary>
        /// Label id to field value. Every label of the project has a key; a value the record lacks
        /// is null.
        /// </summary>
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();

        public string Photo => HasImage ? Constants.COLUMN_YES_HAVE_IMAGE : Constants.COLUMN_NO_HAVE_IMAGE;
        public string Status { get; set; }
        public string StatusDate { get; set; }
        public string Created { get; set; }
        public string Updated { get; set; }
        public string Reviewed { get; set; }
        public string Favorite { get; set; }
        public string Invitation { get; set; }
    }
}
