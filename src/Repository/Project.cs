/*
 * Maps a Project row with its cards, labels, users and configurations. Each collection starts
 * empty, so a new project can take children before saving. Users and Configurations are virtual,
 * which lets Entity Framework load them lazily.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace FenleBex.Repository
{
    [Table("Project")]
    public class Project
    {
        public long Id { get; set; }
        [Required]
        [MaxLength(128)]
        public string ProjectId { get; set; }
        [MaxLength(128)]
        public string RemoteId { get; set; }
        [Required]
        [MaxLength(256)]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable yet required, so a null value fails validation.
        /// </summary>
        [Required]
        public bool? Enabled { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }

        public ICollection<DataCard> DataCards { get; set; } = new List<DataCard>();
        public ICollection<Label> Labels { get; set; } = new List<Label>();
        public virtual ICollection<User> Users { get; set; } = new HashSet<User>();
        public virtual ICollection<Configuration> Configurations { get; set; } = new HashSet<Configuration>();
    }
}
