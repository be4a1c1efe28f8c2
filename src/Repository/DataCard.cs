/*
 * Maps a DataCard row: a card's data string and required checksum, owned by a project and linked
 * to any number of stored objects. CardId is required and capped at 128 characters, and the
 * optional RemoteId has the same cap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace FenleBex.Repository
{
    [Table("DataCard")]
    public class DataCard
    {
        public long Id { get; set; }
        [Required]
        [MaxLength(128)]
        public string CardId { get; set; }
        [MaxLength(128)]
        public string RemoteId { get; set; }
        public string Data { get; set; }
        [Required]
        public bool Enabled { get; set; }
        [Required]
        public string Checksum { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }

        public Project Project { get; set; }
        public ICollection<ObjectStorage> ObjectStorages { get; set; }
    }
}
