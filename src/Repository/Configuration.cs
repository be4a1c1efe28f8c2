/*
 * Maps a row of the Configuration table: a named, typed text setting tied to one project. Every
 * column but the two timestamps is required, so validation fails without a project or text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace FenleBex.Repository
{
    [Table("Configuration")]
    public class Configuration
    {
        [Required]
        public long Id { get; set; }
        [Required]
        public Project Project { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public string TypeConfig { get; set; }
        [Required]
        public string Text { get; set; }
        [Required]
        public bool Enabled { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
    }
}
