/*
 * Maps a User row whose email and password are required and hold up to 255 characters, with the
 * projects it belongs to starting empty. UserProject holds a pair of user and project ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace FenleBex.Repository
{
    [Table("User")]
    public class User
    {
        public long Id { get; set; }
        [Required]
        [MaxLength(255)]
        public string Email { get; set; }
        [Required]
        [MaxLength(255)]
        public string Password { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }

        public virtual ICollection<Project> Projects { get; set; } = new HashSet<Project>();
    }
    [Table("UserProject")]
    public class UserProject
    {
        public long UserId { get; set; }
        public long ProjectId { get; set; }
    }
}
