// Stand-in replacement for the program's cloud servers (platform API and self-capture service).
// Sign-in is a plain stand-in that checks the data file's users.
// These classes keep the JSON names of the program's DTOs (camelCase) without referencing it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace FenleBex.CloudServer
{
    // Everything the server holds, as read from the data file.
    public sealed class StoreData
    {
        public List<Account> Users { get; set; } = new List<Account>();
        public List<Project> Projects { get; set; } = new List<Project>();
        public List<SelfCapture> Invitations { get; set; } = new List<SelfCapture>();
    }

    // A stored account; also the body of sign-in and account creation requests.
    public sealed class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public List<string> Roles { get; set; } = new List<string>();
        public string AccountType { get; set; }
        public string AccessAllowedType { get; set; }
        public string AccountStatus { get; set; } = "ACTIVE";
        public string Owner { get; set; }

        public bool IsGuest() => Roles.Contains("ROLE_GUEST");

        public string FirstRole() => Roles.FirstOrDefault() ?? "ROLE_USER";
    }

    // A stored project: Guests and Users (its administrators) are e-mail addresses.
    public sealed class Project
    {
        public string ProjectId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? Created { get; set; }
        public List<DataItem> Labels { get; set; } = new List<DataItem>();
        public List<string> Guests { get; set; } = new List<string>();
        public List<string> Users { get; set; } = new List<string>();
        public List<DataCard> DataCards { get; set; } = new List<DataCard>();
    }

    public sealed class DataItem
    {
        public string LabelId { get; set; }
        public int LabelOrder { get; set; }
        public string LabelText { get; set; }
        public string Text { get; set; }
    }

    // A card record (the program's ApiDataCardPayload); also an item of a trace-status request.
    public sealed class DataCard
    {
        public string ProjectId { get; set; }
        public string DataCardId { get; set; }
        public string Checksum { get; set; }
        public List<DataItem> Data { get; set; }
        public List<ImageInfo> Images { get; set; }
        public bool HasImage { get; set; }
        public bool? Favorite { get; set; }
        public bool? Reviewed { get; set; }
        public string TraceStatus { get; set; }
        public DateTime? TraceStatusDate { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }

        public DataCard WithoutImages()
        {
            var copy = (DataCard)MemberwiseClone();
            copy.Images = null;
            return copy;
        }
    }

    public sealed class ImageInfo
    {
        public long FileSize { get; set; }
        public string FileName { get; set; }
        public string FileFormat { get; set; }
        public string CardType { get; set; }
        public string FileBase64 { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
    }

    public sealed class FilterResource
    {
        public string SearchText { get; set; }
        public string LabelId { get; set; }
        public List<string> TraceStatus { get; set; } = new List<string>();
    }

    public sealed class ProjectAssignUser
    {
        public string ProjectId { get; set; }
        public string UserAccount { get; set; }
        public string AccountType { get; set; }
    }

    public sealed class CreateAccountResource
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Account { get; set; }
        public string PlainPassword { get; set; }
        [JsonProperty("MessageSentByMail")]
        public bool MessageSentByMail { get; set; }
    }

    public sealed class SelfCapture
    {
        public string ProjectId { get; set; }
        public string DataCardId { get; set; }
        public string Email { get; set; }
        public string TypeInvite { get; set; }
        public string Status { get; set; }
    }

    // {"dataCards": [...]}: the trace-status request and the self-capture requests and answers.
    public sealed class CardList<T>
    {
        public List<T> DataCards { get; set; } = new List<T>();
    }
}
