/*
 * Maps an ObjectStorage row that describes one stored file by URI, size, name, format and type,
 * with only FileType required, linked to its data card.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace FenleBex.Repository
{
    [Table("ObjectStorage")]
    public class ObjectStorage
    {
        public long Id { get; set; }
        public string URI { get; set; }
        public long FileSize { get; set; }
        public string FileName { get; set; }
        public string FileFormat { get; set; }
        [Required]
        public string FileType { get; set; }

        public DataCard DataCard { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
    }
}
