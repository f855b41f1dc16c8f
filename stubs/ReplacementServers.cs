// Stand-in for the online services' servers this layer's clients call (they cannot be had here): small working replacements that listen on
// 127.0.0.1 on a free port, over HTTP or, for the e-invoicing access point, HTTPS with a certificate of their own. Each keeps what it is sent
// in memory, each business's apart, and answers from it; a request that names no business is refused. The settings the clients read for
// their addresses are pointed at Url (VALNEVIK.Huxley.ReplacementServers).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALNEVIK.Huxley.ReplacementServers
{
    /// <summary>A request as the server read it.</summary>
    public class ServerRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public IDictionary<string, string> Query { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        public string Body { get; set; }

        /// <summary>The path's segments; an empty segment (an id the client had not got) is kept, so that the request is refused.</summary>
        public string[] Segments
        {
            get { return Path.Trim('/').Split('/'); }
        }

        public JObject Json()
        {
            return string.IsNullOrEmpty(Body) ? new JObject() : JObject.Parse(Body);
        }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>A server's answer: a status and a JSON body.</summary>
    public class ServerReply
    {
        public ServerReply(HttpStatusCode status, object body)
        {
            Status = status;
            Body = body == null ? string.Empty : JsonConvert.SerializeObject(body);
        }

        public HttpStatusCode Status { get; private set; }
        public string Body { get; private set; }

        public static ServerReply NotFound(ServerRequest request)
        {
            return new ServerReply(HttpStatusCode.NotFound, new { message = "No such resource: " + request.Method + " " + request.Path });
        }
    }

    /// <summary>A small HTTP/1.1 server on 127.0.0.1: one request a connection, answered by the server's own rules.</summary>
    public abstract class ReplacementServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;

        protected ReplacementServer(bool https = false)
        {
            _certificate = https ? CreateCertificate("CN=127.0.0.1") : null;
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Task.Run(AcceptAsync);
        }

        public string Url
        {
            get { return (_certificate == null ? "http" : "https") + "://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>The thumbprint of the certificate the server shows (HTTPS only).</summary>
        public string CertificateThumbprint
        {
            get { return _certificate == null ? null : _certificate.Thumbprint; }
        }

        /// <summary>A self-signed certificate with its private key, valid for a day; each server has its own, so that no client resumes another's session.</summary>
        public static X509Certificate2 CreateCertificate(string subject)
        {
            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }

        protected abstract ServerReply Answer(ServerRequest request);

        /// <summary>The bearer token the request carries, or null.</summary>
        protected static string BearerToken(ServerRequest request)
        {
            var authorization = request.Header("Authorization");
            return authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && authorization.Length > 7 ? authorization.Substring(7) : null;
        }

        protected static ServerReply Unauthorized()
        {
            return new ServerReply(HttpStatusCode.Unauthorized, new { message = "A bearer token is required." });
        }

        /// <summary>The answer to a request that names no business.</summary>
        protected static ServerReply NoBusiness()
        {
            return new ServerReply(HttpStatusCode.BadRequest, new { message = "A business is required." });
        }

        /// <summary>A one-page PDF document of the lines given (Helvetica, characters outside Latin-1 shown as '?').</summary>
        protected static byte[] Pdf(params string[] lines)
        {
            var text = "BT /F1 12 Tf 16 TL 50 800 Td " + string.Concat(lines.Select(l => "(" + (l ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T* ")) + "ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (_certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(_certificate, false, false);
                        stream = ssl;
                    }
                    using (stream)
                    {
                        var request = Read(stream);
                        ServerReply reply;
                        try
                        {
                            reply = Answer(request);
                        }
                        catch (JsonException e)
                        {
                            reply = new ServerReply(HttpStatusCode.BadRequest, new { message = e.Message });
                        }
                        Write(stream, reply);
                    }
                }
                catch (IOException)
                {
                    // The client went away (or did not trust the certificate): nothing to answer.
                }
                catch (System.Security.Authentication.AuthenticationException)
                {
                }
            }
        }

        private static ServerRequest Read(Stream stream)
        {
            var head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("The request ended early.");
                }
                head.Add((byte)b);
            }
            var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var requestLine = lines[0].Split(' ');
            var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2))
                .GroupBy(h => h[0].Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Last()[1].Trim(), StringComparer.OrdinalIgnoreCase);
            string length;
            var body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            for (var read = 0; read < body.Length;)
            {
                var n = stream.Read(body, read, body.Length - read);
                if (n == 0)
                {
                    throw new IOException("The request body ended early.");
                }
                read += n;
            }
            var target = requestLine[1].Split(new[] { '?' }, 2);
            return new ServerRequest
            {
                Method = requestLine[0],
                Path = Uri.UnescapeDataString(target[0]),
                Query = target.Length == 1 ? new Dictionary<string, string>() : target[1].Split('&').Select(p => p.Split(new[] { '=' }, 2))
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty),
                Headers = headers,
                Body = Encoding.UTF8.GetString(body)
            };
        }

        private static void Write(Stream stream, ServerReply reply)
        {
            var body = Encoding.UTF8.GetBytes(reply.Body);
            var head = "HTTP/1.1 " + (int)reply.Status + " " + reply.Status + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            var bytes = Encoding.ASCII.GetBytes(head);
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    /// <summary>
    /// The e-invoicing access point (APP), over HTTPS: businesses register (POST /registrations), invoices are delivered (POST /invoices) to a
    /// buyer only if the buyer's business number is registered, and responses to invoices (POST /invoice-responses) are taken from registered
    /// businesses only.
    /// </summary>
    public class EInvoiceAccessPoint : ReplacementServer
    {
        public const string RegistrationPath = "/registrations";
        public const string SendPath = "/invoices";
        public const string RespondPath = "/invoice-responses";

        public EInvoiceAccessPoint()
            : base(true)
        {
            Registrations = new ConcurrentQueue<JObject>();
            Invoices = new ConcurrentQueue<JObject>();
            Responses = new ConcurrentQueue<JObject>();
        }

        public ConcurrentQueue<JObject> Registrations { get; private set; }
        public ConcurrentQueue<JObject> Invoices { get; private set; }
        public ConcurrentQueue<JObject> Responses { get; private set; }

        protected override ServerReply Answer(ServerRequest request)
        {
            if (request.Method != "POST")
            {
                return ServerReply.NotFound(request);
            }
            var message = request.Json();
            switch (request.Path)
            {
                case RegistrationPath:
                    if (string.IsNullOrEmpty((string)message["Abn"]) && string.IsNullOrEmpty((string)message["Nzbn"]))
                    {
                        return new ServerReply(HttpStatusCode.BadRequest, new { message = "A business number is required." });
                    }
                    Registrations.Enqueue(message);
                    return new ServerReply(HttpStatusCode.Created, new { businessFileGuid = message["BusinessFileGuid"] });
                case SendPath:
                    var buyer = (string)message.SelectToken("BuyerDetails.ABN") ?? (string)message.SelectToken("BuyerDetails.NZBN");
                    if (!IsRegistered(buyer))
                    {
                        return new ServerReply(HttpStatusCode.UnprocessableEntity, new { message = "The buyer '" + buyer + "' is not registered for e-invoicing." });
                    }
                    Invoices.Enqueue(message);
                    return new ServerReply(HttpStatusCode.Accepted, new { invoiceNumber = message["InvoiceNumber"] });
                case RespondPath:
                    var responder = (string)message["ABN"] ?? (string)message["NZBN"];
                    if (!IsRegistered(responder))
                    {
                        return new ServerReply(HttpStatusCode.Forbidden, new { message = "The business '" + responder + "' is not registered for e-invoicing." });
                    }
                    Responses.Enqueue(message);
                    return new ServerReply(HttpStatusCode.Accepted, new { invoiceNumber = message["InvoiceNumber"] });
            }
            return ServerReply.NotFound(request);
        }

        private bool IsRegistered(string businessNumber)
        {
            return !string.IsNullOrEmpty(businessNumber) && Registrations.Any(r => (string)r["Abn"] == businessNumber || (string)r["Nzbn"] == businessNumber);
        }
    }

    /// <summary>
    /// The employee onboarding and benefits service (Flare). Every call needs a bearer token and names its business; the server keeps each
    /// business's state apart and refuses a request that names none. A business's employees are invited (v1 and v2 invitation routes); the
    /// server keeps each invite, answers its status and invite code, cancels it, and, once the employee has onboarded on Flare's side
    /// (Onboard), answers so with the employee's onboarding snapshot and superannuation choice form (PDFs; the form names the business's
    /// default fund). The benefits questions are answered from the invited employees (whether any has benefits, whose email addresses are
    /// shared or invalid, the link to the business's benefits, those still to onboard, backfilling benefits to all). An employee already
    /// invited is refused. It keeps each business's Fair Work information statement settings, whether it is a partner (Partner), and its
    /// default superannuation fund as the company file tells it (POST /benefit/businesses/{business}/default-super-fund).
    /// </summary>
    public class FlareOnboardingServer : ReplacementServer
    {
        private readonly ConcurrentDictionary<string, Invite> _invites = new ConcurrentDictionary<string, Invite>();
        private readonly ConcurrentDictionary<string, string> _defaultSuperFunds = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, JObject> _statementSettings = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, bool> _partners = new ConcurrentDictionary<string, bool>();

        public class Invite
        {
            public string Business { get; set; }
            public int EmployeeId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string EmailAddress { get; set; }
            public bool IsBenefitEnabled { get; set; }
            public string ProfileId { get; set; }
            public int InstanceId { get; set; }
            public DateTime InvitedOn { get; set; }
            public DateTime? OnboardedOn { get; set; }
        }

        public IEnumerable<Invite> Invites
        {
            get { return _invites.Values; }
        }

        /// <summary>Each business's default superannuation fund (its USI), as the company file last told it.</summary>
        public IDictionary<string, string> DefaultSuperFunds
        {
            get { return _defaultSuperFunds; }
        }

        /// <summary>The invited employee completes onboarding on Flare's side; false if the business has not invited them.</summary>
        public bool Onboard(string business, int employeeId)
        {
            var invite = Find(business, employeeId.ToString());
            if (invite != null)
            {
                invite.OnboardedOn = DateTime.Now;
            }
            return invite != null;
        }

        /// <summary>Makes the business an integrated partner.</summary>
        public void Partner(string business)
        {
            _partners[business] = true;
        }

        protected override ServerReply Answer(ServerRequest request)
        {
            if (BearerToken(request) == null)
            {
                return Unauthorized();
            }
            var segments = request.Segments;
            if (request.Method == "POST" && segments.Length == 4 && segments[0] == "benefit" && segments[1] == "businesses" && segments[3] == "default-super-fund")
            {
                if (string.IsNullOrWhiteSpace(segments[2]))
                {
                    return NoBusiness();
                }
                _defaultSuperFunds[segments[2]] = (string)request.Json()["SuperFundUsi"];
                return new ServerReply(HttpStatusCode.OK, new { Success = true });
            }
            if (segments.Length < 3 || segments[0] != "businesses")
            {
                return ServerReply.NotFound(request);
            }
            var business = segments[1];
            if (string.IsNullOrWhiteSpace(business))
            {
                return NoBusiness();
            }
            var route = request.Method + " " + string.Join("/", segments.Skip(2).Select((s, i) => i == 1 && segments[2] == "employees" ? "{id}" : s));
            var invite = segments.Length == 5 ? Find(business, segments[3]) : null;
            var benefitsUrl = Url + "/benefits/" + business;
            switch (route)
            {
                case "POST review-invite-request":
                case "POST employee-review-invite":
                    return Add(business, request.Json(), "employeeId", null);
                case "POST employee-invites":
                    return Add(business, (JObject)request.Json()["userDetail"], "id", "guid");
                case "GET employees/{id}/invite-status":
                    return invite == null ? ServerReply.NotFound(request) : new ServerReply(HttpStatusCode.OK, new { InviteStatusType = "Legacy", InviteStatus = "User_Invited", Success = true });
                case "GET employees/{id}/invite":
                    return invite == null ? ServerReply.NotFound(request) : new ServerReply(HttpStatusCode.OK, new { invite.ProfileId, invite.InstanceId });
                case "GET employees/{id}/onboarded":
                    return invite == null ? ServerReply.NotFound(request) : new ServerReply(HttpStatusCode.OK, new { FlareOnboarded = invite.OnboardedOn != null, EmployeeCreatedOn = invite.InvitedOn, SnapshotCreated = invite.OnboardedOn != null });
                case "GET employees/{id}/snapshot-pdf":
                    return invite == null || invite.OnboardedOn == null ? ServerReply.NotFound(request) : new ServerReply(HttpStatusCode.OK, new
                    {
                        SnapshotPdfBase64 = Convert.ToBase64String(Pdf("Onboarding snapshot", invite.FirstName + " " + invite.LastName, invite.EmailAddress, "Onboarded " + invite.OnboardedOn.Value.ToString("yyyy-MM-dd")))
                    });
                case "GET employees/{id}/super-form":
                    string fund;
                    return invite == null || invite.OnboardedOn == null ? ServerReply.NotFound(request) : new ServerReply(HttpStatusCode.OK, new
                    {
                        SuperFormBase64 = Convert.ToBase64String(Pdf("Superannuation standard choice form", invite.FirstName + " " + invite.LastName, "Employer's default fund USI: " + (_defaultSuperFunds.TryGetValue(business, out fund) ? fund : string.Empty)))
                    });
                case "POST cancel-invite":
                    var profileId = (string)request.Json()["profileId"];
                    var cancelled = _invites.Where(i => i.Value.Business == business && i.Value.ProfileId == profileId).Select(i => i.Key).ToList();
                    Invite removed;
                    cancelled.ForEach(k => _invites.TryRemove(k, out removed));
                    return new ServerReply(HttpStatusCode.OK, new { Success = cancelled.Any() });
                case "GET benefit/status":
                    return new ServerReply(HttpStatusCode.OK, new { BenefitStatus = Of(business).Any(i => i.IsBenefitEnabled && i.OnboardedOn != null) ? "SignedUp" : "NotSignedUp", Success = true });
                case "GET benefit-consent":
                    return new ServerReply(HttpStatusCode.OK, new { BenefitsEnabled = Of(business).Any(i => i.IsBenefitEnabled), Success = true });
                case "GET benefit-url":
                    var enabled = Of(business).Any(i => i.IsBenefitEnabled);
                    return new ServerReply(HttpStatusCode.OK, new { BenefitsUrl = enabled ? benefitsUrl : null, Success = enabled });
                case "PUT benefit-backfill":
                    var backfilled = Of(business).Where(i => !i.IsBenefitEnabled).ToList();
                    backfilled.ForEach(i => i.IsBenefitEnabled = true);
                    return new ServerReply(HttpStatusCode.OK, new { EmployeesBackfilled = backfilled.Count, Success = true });
                case "GET salary-packaging/task-summary":
                    var waiting = Of(business).Count(i => i.IsBenefitEnabled && i.OnboardedOn == null);
                    return new ServerReply(HttpStatusCode.OK, new { TaskCount = waiting, TaskDescription = waiting + " employee(s) with benefits yet to finish onboarding", TaskAction = benefitsUrl, Success = true });
                case "GET benefit-employee-check":
                    var employees = Of(business).ToList();
                    return new ServerReply(HttpStatusCode.OK, new
                    {
                        DuplicateEmails = employees.GroupBy(i => (i.EmailAddress ?? string.Empty).ToLowerInvariant()).Where(g => g.Count() > 1)
                            .SelectMany(g => g).Select(i => new Dictionary<string, string> { { i.EmployeeId.ToString(), i.EmailAddress } }).ToList(),
                        InvalidEmails = employees.Where(i => i.EmailAddress == null || !i.EmailAddress.Contains("@"))
                            .Select(i => new Dictionary<string, string> { { i.EmployeeId.ToString(), i.EmailAddress } }).ToList(),
                        Success = true
                    });
                case "POST fwisoptin":
                    var posted = request.Json();
                    _statementSettings[business] = new JObject { { "IsFwisOptedIn", posted["IsFwisOptedIn"] }, { "IsInviteOnlyOnboardingEnabled", posted["IsInviteOnlyOnboardingEnabled"] }, { "Success", true } };
                    return new ServerReply(HttpStatusCode.OK, _statementSettings[business]);
                case "GET fwisoptin":
                    JObject settings;
                    return new ServerReply(HttpStatusCode.OK, _statementSettings.TryGetValue(business, out settings) ? settings : new JObject { { "IsFwisOptedIn", false }, { "IsInviteOnlyOnboardingEnabled", true }, { "Success", true } });
                case "GET partner-status":
                    return new ServerReply(HttpStatusCode.OK, new { IsPartner = _partners.ContainsKey(business) });
            }
            return ServerReply.NotFound(request);
        }

        private ServerReply Add(string business, JObject employee, string idName, string guidName)
        {
            var invite = new Invite
            {
                Business = business,
                EmployeeId = (int)employee[idName],
                FirstName = (string)employee["firstName"],
                LastName = (string)employee["lastName"],
                EmailAddress = (string)employee["emailAddress"],
                IsBenefitEnabled = (bool?)employee["isBenefitEnabled"] ?? false,
                ProfileId = (guidName == null ? null : (string)employee[guidName]) ?? Guid.NewGuid().ToString(),
                InstanceId = Of(business).Count() + 1,
                InvitedOn = DateTime.Now
            };
            if (Find(business, invite.EmployeeId.ToString()) != null)
            {
                var error = "Employee " + invite.EmployeeId + " is already invited.";
                return new ServerReply(HttpStatusCode.Conflict, new { Success = false, Errors = new[] { error }, ErrorDisplayMessages = new[] { error } });
            }
            _invites[business + "/" + invite.EmployeeId] = invite;
            return new ServerReply(HttpStatusCode.OK, new { Success = true, EmployeeId = invite.EmployeeId, Errors = new string[0], ErrorDisplayMessages = new string[0] });
        }

        private Invite Find(string business, string employeeId)
        {
            Invite invite;
            return _invites.TryGetValue(business + "/" + employeeId, out invite) ? invite : null;
        }

        private IEnumerable<Invite> Of(string business)
        {
            return _invites.Values.Where(i => i.Business == business).OrderBy(i => i.EmployeeId);
        }
    }

    /// <summary>The invoice finance service: GET /eligibility/{business} answers whether the business is offered finance, and where to apply; a request naming no business is refused.</summary>
    public class InvoiceFinanceServer : ReplacementServer
    {
        private readonly ConcurrentDictionary<string, string> _offers = new ConcurrentDictionary<string, string>();

        /// <summary>Offers the business finance: its eligibility answer will say so and link to where it applies.</summary>
        public void Offer(string business)
        {
            _offers[business] = Url + "/apply/" + business;
        }

        protected override ServerReply Answer(ServerRequest request)
        {
            if (BearerToken(request) == null)
            {
                return Unauthorized();
            }
            var segments = request.Segments;
            if (request.Method != "GET" || segments[0] != "eligibility")
            {
                return ServerReply.NotFound(request);
            }
            var business = segments.Length > 1 ? segments[1] : string.Empty;
            if (string.IsNullOrWhiteSpace(business))
            {
                return NoBusiness();
            }
            string entryUrl;
            return _offers.TryGetValue(business, out entryUrl)
                ? new ServerReply(HttpStatusCode.OK, new { eligible = true, message = "Invoice finance is available.", entryUrl })
                : new ServerReply(HttpStatusCode.OK, new { eligible = false, message = "The business is not eligible for invoice finance.", entryUrl = (string)null });
        }
    }

    /// <summary>
    /// The online payment service (PurplePay): POST /company/{id}/batch takes a batch of payments whose lines add up to its amount, keeps it
    /// and answers with the link to it, numbered among the company's batches; a batch whose lines do not add up, or that names no company, is refused.
    /// </summary>
    public class PurplePayServer : ReplacementServer
    {
        private readonly ConcurrentDictionary<string, int> _batchCounts = new ConcurrentDictionary<string, int>();

        public PurplePayServer()
        {
            Batches = new ConcurrentQueue<JObject>();
        }

        public ConcurrentQueue<JObject> Batches { get; private set; }

        protected override ServerReply Answer(ServerRequest request)
        {
            if (BearerToken(request) == null)
            {
                return Unauthorized();
            }
            var segments = request.Segments;
            if (request.Method != "POST" || segments.Length != 3 || segments[0] != "company" || segments[2] != "batch")
            {
                return ServerReply.NotFound(request);
            }
            if (string.IsNullOrWhiteSpace(segments[1]))
            {
                return NoBusiness();
            }
            var batch = request.Json();
            var lines = batch["Lines"] as JArray ?? new JArray();
            if (!lines.Any() || lines.Sum(l => (decimal)l["Amount"]) != (decimal)batch["Amount"])
            {
                return new ServerReply(HttpStatusCode.BadRequest, new { message = "The batch's lines do not add up to its amount." });
            }
            Batches.Enqueue(batch);
            return new ServerReply(HttpStatusCode.Created, new { selfLink = new { Url = Url + "/company/" + segments[1] + "/batch/" + _batchCounts.AddOrUpdate(segments[1], 1, (company, count) => count + 1) } });
        }
    }

    /// <summary>The live currency rates service: GET ...?access_key=..&amp;base=.. answers its rates against its base currency, for its key.</summary>
    public class LiveCurrencyRatesServer : ReplacementServer
    {
        private readonly string _accessKey;
        private readonly string _baseCurrency;
        private readonly IDictionary<string, string> _rates;

        /// <param name="accessKey">The key the service hands out.</param>
        /// <param name="baseCurrency">The currency the rates are against.</param>
        /// <param name="rates">How much of each currency one of the base currency buys, as the service publishes it.</param>
        public LiveCurrencyRatesServer(string accessKey, string baseCurrency, IDictionary<string, string> rates)
        {
            _accessKey = accessKey;
            _baseCurrency = baseCurrency;
            _rates = rates;
        }

        protected override ServerReply Answer(ServerRequest request)
        {
            string key, currency;
            if (!request.Query.TryGetValue("access_key", out key) || key != _accessKey)
            {
                return new ServerReply(HttpStatusCode.Unauthorized, new { message = "Invalid access key." });
            }
            if (!request.Query.TryGetValue("base", out currency) || currency != _baseCurrency)
            {
                return new ServerReply(HttpStatusCode.BadRequest, new { message = "Rates are published against " + _baseCurrency + " only." });
            }
            return new ServerReply(HttpStatusCode.OK, new { timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), @base = currency, rates = _rates });
        }
    }

    /// <summary>
    /// The online invoice service (Popeye). GET /invoice/{invoice}/business/{business}/generate-view-url?formName=..&amp;source=.. gives the
    /// invoice's view link (one for each business, invoice, form and source: an opaque token under /view/) with its QR code as a PNG (base64).
    /// GET /invoice/{invoice}/invoice-crn?company_id=..&amp;amount=..&amp;due_date=..&amp;invoice_number=.. gives the server's BPay biller code and the
    /// customer reference number (CRN) that pays the invoice: one for each business and invoice, issued in turn, with its MOD10V01 (Luhn) check
    /// digit, kept with the amount in cents and the due date (yyyy-MM-dd) last asked for. A request without what it needs is refused.
    /// </summary>
    public class PopeyeServer : ReplacementServer
    {
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, ViewLink> _links = new ConcurrentDictionary<string, ViewLink>();
        private readonly ConcurrentDictionary<string, Payable> _payables = new ConcurrentDictionary<string, Payable>();
        private readonly ConcurrentDictionary<string, string> _references = new ConcurrentDictionary<string, string>();

        /// <summary>What a view link opens: the business's invoice in a form, for where it was asked from.</summary>
        public class ViewLink
        {
            public string Business { get; set; }
            public string Invoice { get; set; }
            public string FormName { get; set; }
            public string Source { get; set; }
        }

        /// <summary>The invoice a customer reference number pays, and for how much (in cents) by when.</summary>
        public class Payable
        {
            public string Business { get; set; }
            public string Invoice { get; set; }
            public string InvoiceNumber { get; set; }
            public long AmountInCents { get; set; }
            public DateTime DueDate { get; set; }
        }

        public PopeyeServer(string billerCode)
        {
            BillerCode = billerCode;
        }

        public string BillerCode { get; private set; }

        /// <summary>The invoice that a view link the server gave opens, or null.</summary>
        public ViewLink Open(string url)
        {
            ViewLink link;
            return url != null && url.StartsWith(Url + "/view/", StringComparison.Ordinal) && _links.TryGetValue(url.Substring(Url.Length + 6), out link) ? link : null;
        }

        /// <summary>What a customer reference number the server issued pays, or null.</summary>
        public Payable Paying(string crn)
        {
            Payable payable;
            return crn != null && _payables.TryGetValue(crn, out payable) ? payable : null;
        }

        protected override ServerReply Answer(ServerRequest request)
        {
            var segments = request.Segments;
            if (request.Method != "GET" || segments[0] != "invoice")
            {
                return ServerReply.NotFound(request);
            }
            if (segments.Length == 5 && segments[2] == "business" && segments[4] == "generate-view-url")
            {
                return ViewUrl(new ViewLink { Invoice = segments[1], Business = segments[3], FormName = Query(request, "formName"), Source = Query(request, "source") });
            }
            if (segments.Length == 3 && segments[2] == "invoice-crn")
            {
                return Reference(request, segments[1]);
            }
            return ServerReply.NotFound(request);
        }

        private ServerReply ViewUrl(ViewLink link)
        {
            if (new[] { link.Invoice, link.Business, link.FormName, link.Source }.Any(string.IsNullOrWhiteSpace))
            {
                return new ServerReply(HttpStatusCode.BadRequest, new { message = "An invoice, business, form name and source are required." });
            }
            var token = _tokens.GetOrAdd(string.Join("/", link.Business, link.Invoice, link.FormName, link.Source), key => Guid.NewGuid().ToString("N"));
            _links.TryAdd(token, link);
            var url = Url + "/view/" + token;
            using (var data = new QRCoder.QRCodeGenerator().CreateQrCode(url, QRCoder.QRCodeGenerator.ECCLevel.M))
            {
                return new ServerReply(HttpStatusCode.OK, new { encryptedUrl = url, qrCode = Convert.ToBase64String(new QRCoder.PngByteQRCode(data).GetGraphic(4)) });
            }
        }

        private ServerReply Reference(ServerRequest request, string invoice)
        {
            long amount;
            DateTime dueDate;
            var payable = new Payable { Business = Query(request, "company_id"), Invoice = invoice, InvoiceNumber = Query(request, "invoice_number") };
            if (string.IsNullOrWhiteSpace(payable.Business) || string.IsNullOrWhiteSpace(invoice) || string.IsNullOrWhiteSpace(payable.InvoiceNumber))
            {
                return new ServerReply(HttpStatusCode.BadRequest, new { message = "A business, invoice and invoice number are required." });
            }
            if (!long.TryParse(Query(request, "amount"), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                return new ServerReply(HttpStatusCode.BadRequest, new { message = "The amount must be a whole number of cents above nothing." });
            }
            if (!DateTime.TryParseExact(Query(request, "due_date"), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dueDate))
            {
                return new ServerReply(HttpStatusCode.BadRequest, new { message = "The due date must be given as yyyy-MM-dd." });
            }
            payable.AmountInCents = amount;
            payable.DueDate = dueDate;
            string crn;
            lock (_references)
            {
                crn = _references.GetOrAdd(payable.Business + "/" + invoice, key => WithCheckDigit((_references.Count + 1).ToString("D9")));
            }
            _payables[crn] = payable;
            return new ServerReply(HttpStatusCode.OK, new { BillerCode, CRN = crn });
        }

        /// <summary>The number with its MOD10V01 (Luhn) check digit after it, as BPay references carry it.</summary>
        public static string WithCheckDigit(string number)
        {
            var sum = number.Reverse().Select((c, i) => (c - '0') * (i % 2 == 0 ? 2 : 1)).Sum(d => d / 10 + d % 10);
            return number + (10 - sum % 10) % 10;
        }

        private static string Query(ServerRequest request, string name)
        {
            string value;
            return request.Query.TryGetValue(name, out value) ? value : null;
        }
    }
}
