// Stand-in replacement for the program's cloud servers (platform API and self-capture service).
// Sign-in is a plain stand-in that checks the data file's users; the state lives in memory only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FenleBex.CloudServer
{
    /// <summary>
    /// Serves the platform API under /api and the self-capture service under /capture.
    /// </summary>
    public sealed class CloudServer : IDisposable
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        private readonly object gate = new object();
        private readonly StoreData store;
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private HttpListener listener;

        public CloudServer(string dataFile)
        {
            store = JsonConvert.DeserializeObject<StoreData>(File.ReadAllText(dataFile, Encoding.UTF8), JsonSettings) ?? new StoreData();
            foreach (var project in store.Projects)
            {
                foreach (var card in project.DataCards)
                {
                    card.ProjectId = project.ProjectId;
                    card.Data = card.Data ?? new List<DataItem>();
                    card.Images = card.Images ?? new List<ImageInfo>();
                }
            }
        }

        public void Start(int port)
        {
            var started = new HttpListener();
            started.Prefixes.Add("http://127.0.0.1:" + port + "/");
            started.Start();
            listener = started;
            new Thread(() => AcceptLoop(started)) { IsBackground = true, Name = "CloudServer" }.Start();
        }

        public void Dispose()
        {
            listener?.Close();
            listener = null;
        }

        private void AcceptLoop(HttpListener accepting)
        {
            while (accepting.IsListening)
            {
                try
                {
                    var context = accepting.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
            }
        }

        private void Serve(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (gate)
                {
                    reply = Handle(context.Request, body);
                }
            }
            catch (JsonException)
            {
                reply = Error(400, "Cuerpo JSON inválido");
            }
            catch (Exception e)
            {
                reply = Error(500, e.Message);
            }
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = "application/json; charset=utf-8";
                foreach (var header in reply.Headers)
                {
                    response.AddHeader(header.Key, header.Value);
                }
                var bytes = Encoding.UTF8.GetBytes(reply.Json);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // The client went away.
            }
        }

        private Reply Handle(HttpListenerRequest request, string body)
        {
            string route = request.HttpMethod.ToUpperInvariant() + " " + request.Url.AbsolutePath.TrimEnd('/');
            NameValueCollection query = request.QueryString;
            string[] arg;
            if (Match(route, "POST /api/auth/sign-in", out arg))
            {
                return SignIn(Read<Account>(body));
            }
            string token = request.Headers["Authorization"];
            string email;
            var user = token != null && tokens.TryGetValue(token, out email) ? FindAccount(email) : null;
            if (user == null)
            {
                return Error(401, "Token inválido");
            }
            if (Match(route, "GET /api/users/roles", out arg))
                return Ok(user.Roles);
            if (Match(route, "GET /api/projects/available", out arg))
                return AvailableProjects(user);
            if (Match(route, "POST /api/projects/{}/data-cards/filter", out arg))
                return Filter(arg[0], query, Read<FilterResource>(body));
            if (Match(route, "GET /api/projects/{}/data-cards/{}", out arg))
                return GetCard(arg[0], arg[1]);
            if (Match(route, "POST /api/projects/{}/data-cards", out arg))
                return Upload(arg[0], Read<DataCard>(body));
            if (Match(route, "DELETE /api/projects/{}/data-cards/{}/image", out arg))
                return DeleteImage(arg[0], arg[1]);
            if (Match(route, "PUT /api/projects/{}/data-cards/{}/reviewed", out arg))
                return SetFlag(arg[0], arg[1], query["value"], (card, value) => card.Reviewed = value);
            if (Match(route, "PUT /api/projects/{}/data-cards/{}/favorite", out arg))
                return SetFlag(arg[0], arg[1], query["value"], (card, value) => card.Favorite = value);
            if (Match(route, "POST /api/data-cards/trace-status", out arg))
                return SetTraceStatus(Read<CardList<DataCard>>(body).DataCards);
            if (Match(route, "POST /api/users/search", out arg))
                return Search(Read<Dictionary<string, string>>(body));
            if (Match(route, "POST /api/projects/{}/users", out arg))
                return Assign(user, arg[0], Read<ProjectAssignUser>(body));
            if (Match(route, "POST /api/accounts/users", out arg))
                return CreateAccount(user, Read<Account>(body), false);
            if (Match(route, "POST /api/accounts/guests", out arg))
                return CreateAccount(user, Read<Account>(body), true);
            if (Match(route, "POST /capture/self-capture", out arg))
                return Invite(Read<CardList<SelfCapture>>(body).DataCards);
            if (Match(route, "POST /capture/self-capture/cards/status", out arg))
                return InvitationStatus(Read<CardList<SelfCapture>>(body).DataCards);
            return Error(404, "Ruta no encontrada");
        }

        private Reply SignIn(Account signIn)
        {
            var account = FindAccount(signIn.Email);
            if (account == null || account.Password != signIn.Password)
            {
                return Error(401, "Usuario o contraseña incorrectos");
            }
            string token = "Bearer " + Guid.NewGuid();
            tokens[token] = account.Email;
            return Ok(new { token });
        }

        // The projects the user administers or is a guest of (all of them for ROLE_ADMIN).
        private Reply AvailableProjects(Account user)
        {
            bool isAdmin = user.Roles.Contains("ROLE_ADMIN");
            return Ok(store.Projects
                .Where(p => isAdmin || ContainsEmail(p.Users, user.Email) || ContainsEmail(p.Guests, user.Email))
                .Select(p => new
                {
                    projectId = p.ProjectId,
                    name = p.Name,
                    description = p.Description,
                    created = p.Created,
                    labels = p.Labels,
                    guests = p.Guests.Select(GuestView).ToList(),
                    users = p.Users.Select(UserView).ToList()
                }));
        }

        // One page (1-based) of the project's cards that pass the filter, without images; the totals go in the
        // paging headers.
        private Reply Filter(string projectId, NameValueCollection query, FilterResource filter)
        {
            var project = FindProject(projectId);
            if (project == null)
            {
                return Error(404, "Proyecto no encontrado");
            }
            int page, pageSize;
            page = int.TryParse(query["page"], out page) && page > 0 ? page : 1;
            pageSize = int.TryParse(query["pageSize"], out pageSize) && pageSize > 0 ? pageSize : 20;
            var matches = project.DataCards.Where(card => Passes(card, filter, query)).ToList();
            int withImage = matches.Count(HasImage);
            var reply = Ok(matches.Skip((page - 1) * pageSize).Take(pageSize).Select(card => Refresh(card).WithoutImages()));
            reply.Headers["totalRecords"] = matches.Count.ToString();
            reply.Headers["totalPages"] = ((matches.Count + pageSize - 1) / pageSize).ToString();
            reply.Headers["currentPage"] = page.ToString();
            reply.Headers["pageSize"] = pageSize.ToString();
            reply.Headers["totalWithImage"] = withImage.ToString();
            reply.Headers["totalWithoutImage"] = (matches.Count - withImage).ToString();
            reply.Headers["totalRecordsInProject"] = project.DataCards.Count.ToString();
            return reply;
        }

        private static bool Passes(DataCard card, FilterResource filter, NameValueCollection query)
        {
            bool textFound = string.IsNullOrEmpty(filter.SearchText) || card.Data.Any(item =>
                (string.IsNullOrEmpty(filter.LabelId) || string.Equals(item.LabelId, filter.LabelId, StringComparison.OrdinalIgnoreCase))
                && item.Text != null && item.Text.IndexOf(filter.SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
            bool statusFound = filter.TraceStatus == null || filter.TraceStatus.Count == 0 || filter.TraceStatus.Contains(card.TraceStatus);
            bool withImage = ParseBool(query["withImage"]) == true;
            bool withoutImage = ParseBool(query["withoutImage"]) == true;
            bool? reviewed = ParseBool(query["reviewed"]);
            bool? favorite = ParseBool(query["favorite"]);
            return textFound && statusFound
                && (withImage == withoutImage || HasImage(card) == withImage)
                && (!reviewed.HasValue || (card.Reviewed ?? false) == reviewed.Value)
                && (!favorite.HasValue || (card.Favorite ?? false) == favorite.Value);
        }

        private Reply GetCard(string projectId, string dataCardId)
        {
            var card = FindCard(projectId, dataCardId);
            return card == null ? Error(404, "Registro no encontrado") : Ok(Refresh(card));
        }

        // Inserts the card (status NEW), or replaces the data and, when sent, the images of an existing one
        // (status UPDATED).
        private Reply Upload(string projectId, DataCard sent)
        {
            var project = FindProject(projectId);
            if (project == null)
            {
                return Error(404, "Proyecto no encontrado");
            }
            var now = DateTime.UtcNow;
            var card = FindCard(projectId, sent.DataCardId);
            if (card == null)
            {
                string id = string.IsNullOrEmpty(sent.DataCardId) ? Guid.NewGuid().ToString() : sent.DataCardId;
                card = new DataCard { ProjectId = project.ProjectId, DataCardId = id, Created = now, TraceStatus = "NEW" };
                project.DataCards.Add(card);
            }
            else
            {
                card.TraceStatus = "UPDATED";
            }
            card.TraceStatusDate = now;
            card.Updated = now;
            card.Data = sent.Data ?? card.Data ?? new List<DataItem>();
            card.Images = sent.Images ?? card.Images ?? new List<ImageInfo>();
            card.Favorite = sent.Favorite ?? card.Favorite ?? false;
            card.Reviewed = sent.Reviewed ?? card.Reviewed ?? false;
            return Ok(Refresh(card));
        }

        private Reply DeleteImage(string projectId, string dataCardId)
        {
            var card = FindCard(projectId, dataCardId);
            if (card == null)
            {
                return Error(404, "Registro no encontrado");
            }
            card.Images.RemoveAll(image => string.Equals(image.CardType, "PRIMARY_IMAGE", StringComparison.OrdinalIgnoreCase));
            card.Updated = DateTime.UtcNow;
            return Ok(new { });
        }

        private Reply SetFlag(string projectId, string dataCardId, string text, Action<DataCard, bool> set)
        {
            var card = FindCard(projectId, dataCardId);
            bool? value = ParseBool(text);
            if (card == null || !value.HasValue)
            {
                return card == null ? Error(404, "Registro no encontrado") : Error(400, "value debe ser true o false");
            }
            set(card, value.Value);
            return Ok(new { });
        }

        // Sets every listed card's trace status, or none when any card is unknown.
        private Reply SetTraceStatus(List<DataCard> items)
        {
            var missing = items.FirstOrDefault(item => FindCard(item.ProjectId, item.DataCardId) == null);
            if (missing != null)
            {
                return Error(404, "Registro no encontrado: " + missing.DataCardId);
            }
            foreach (var item in items)
            {
                var card = FindCard(item.ProjectId, item.DataCardId);
                card.TraceStatus = item.TraceStatus;
                card.TraceStatusDate = DateTime.UtcNow;
            }
            return Ok(new { });
        }

        private Reply Search(Dictionary<string, string> search)
        {
            string text;
            text = search.TryGetValue("text", out text) && text != null ? text : "";
            var found = store.Users.Where(a => a.Email.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return Ok(new
            {
                users = found.Where(a => !a.IsGuest()).Select(a => UserView(a.Email)).ToList(),
                guests = found.Where(a => a.IsGuest()).Select(a => GuestView(a.Email)).ToList()
            });
        }

        // Adds the account to the project's guests (ROLE_GUEST) or administrators (other types).
        private Reply Assign(Account user, string projectId, ProjectAssignUser assign)
        {
            if (!user.Roles.Contains("ROLE_ADMIN") && !user.Roles.Contains("ROLE_USER"))
            {
                return Error(403, "No tienes permiso para asignar cuentas");
            }
            var project = FindProject(projectId);
            var account = FindAccount(assign.UserAccount);
            if (project == null || account == null)
            {
                return Error(404, project == null ? "Proyecto no encontrado" : "Cuenta no encontrada");
            }
            var members = assign.AccountType == "ROLE_GUEST" ? project.Guests : project.Users;
            if (ContainsEmail(members, account.Email))
            {
                return Error(409, "La cuenta ya está asignada al proyecto");
            }
            members.Add(account.Email);
            return Ok(assign);
        }

        private Reply CreateAccount(Account creator, Account request, bool guest)
        {
            string email = (request.Email ?? "").Trim();
            if (email.Length == 0 || FindAccount(email) != null)
            {
                return Answer(email.Length == 0 ? 400 : 409, new CreateAccountResource
                {
                    Success = false,
                    Message = email.Length == 0 ? "El correo es obligatorio" : "La cuenta ya existe",
                    Account = email
                });
            }
            var account = new Account { Email = email, Password = NewPassword() };
            account.Roles.Add(guest ? "ROLE_GUEST" : string.IsNullOrEmpty(request.AccountType) ? "ROLE_USER" : request.AccountType);
            if (guest)
            {
                account.AccessAllowedType = request.AccessAllowedType ?? "FOR_OWNER";
                account.Owner = creator.Email;
            }
            store.Users.Add(account);
            return Ok(new CreateAccountResource { Success = true, Message = "Cuenta creada", Account = email, PlainPassword = account.Password });
        }

        // Stores (or replaces) each card's invitation, sent when the e-mail looks valid.
        private Reply Invite(List<SelfCapture> invitations)
        {
            foreach (var invitation in invitations)
            {
                int at = invitation.Email?.IndexOf('@') ?? -1;
                bool valid = at > 0 && invitation.Email.IndexOf('.', at) > at + 1 && !invitation.Email.EndsWith(".");
                invitation.Status = valid ? "INVITATION_SENT" : "ERROR_VALIDATION_TRY_AGAIN";
                store.Invitations.RemoveAll(i => i.ProjectId == invitation.ProjectId && i.DataCardId == invitation.DataCardId);
                store.Invitations.Add(invitation);
            }
            return Ok(new CardList<SelfCapture> { DataCards = invitations });
        }

        private Reply InvitationStatus(List<SelfCapture> asked)
        {
            var found = asked
                .Select(a => store.Invitations.FirstOrDefault(i => i.ProjectId == a.ProjectId && i.DataCardId == a.DataCardId))
                .Where(i => i != null)
                .ToList();
            return Ok(new CardList<SelfCapture> { DataCards = found });
        }

        // Fills in the card's derived fields (checksum, hasImage) before it is answered.
        private static DataCard Refresh(DataCard card)
        {
            card.Checksum = Checksum(card.Data);
            card.HasImage = HasImage(card);
            return card;
        }

        // Lowercase hex MD5 of the UTF-8 lines "labelId=text" of the non-empty fields, ordered by labelId and
        // joined with "\n", as the program computes it.
        private static string Checksum(IEnumerable<DataItem> data)
        {
            var lines = data.Where(item => !string.IsNullOrEmpty(item.Text))
                .OrderBy(item => item.LabelId, StringComparer.Ordinal)
                .Select(item => item.LabelId + "=" + item.Text);
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", lines)));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        private static bool HasImage(DataCard card) => card.Images != null && card.Images.Count > 0;

        private object GuestView(string email)
        {
            var account = FindAccount(email);
            return new { email, owner = account?.Owner, accessAllowedType = account?.AccessAllowedType ?? "FOR_OWNER" };
        }

        private object UserView(string email)
        {
            var account = FindAccount(email);
            return new { email, accountType = account?.FirstRole() ?? "ROLE_USER", accountStatus = account?.AccountStatus ?? "ACTIVE" };
        }

        private Account FindAccount(string email) =>
            store.Users.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        private Project FindProject(string projectId) => store.Projects.FirstOrDefault(p => p.ProjectId == projectId);

        private DataCard FindCard(string projectId, string dataCardId) =>
            FindProject(projectId)?.DataCards.FirstOrDefault(c => c.DataCardId == dataCardId);

        private static bool ContainsEmail(IEnumerable<string> emails, string email) =>
            emails.Any(e => string.Equals(e, email, StringComparison.OrdinalIgnoreCase));

        private static bool? ParseBool(string text) => text == "true" ? true : text == "false" ? false : (bool?)null;

        private static string NewPassword()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
            var bytes = new byte[10];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        // Matches "METHOD /path" against a pattern where "{}" stands for one path segment, and gives those
        // segments (unescaped) in arg.
        private static bool Match(string route, string pattern, out string[] arg)
        {
            var match = Regex.Match(route, "^" + Regex.Escape(pattern).Replace(@"\{}", "([^/]+)") + "$");
            arg = match.Groups.Cast<Group>().Skip(1).Select(g => Uri.UnescapeDataString(g.Value)).ToArray();
            return match.Success;
        }

        private static T Read<T>(string body) where T : class =>
            JsonConvert.DeserializeObject<T>(body, JsonSettings) ?? throw new JsonSerializationException("Cuerpo vacío");

        private static Reply Answer(int status, object body) =>
            new Reply { Status = status, Json = JsonConvert.SerializeObject(body, JsonSettings) };

        private static Reply Ok(object body) => Answer(200, body);

        private static Reply Error(int status, string message) => Answer(status, new { message });

        // An answer, serialized while the state lock is held.
        private sealed class Reply
        {
            public int Status;
            public string Json;
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
        }
    }
}
