// Stand-in for the app's web service (Helper.Ws_MainUrl), which can't be had here: ASP.NET Core on
// the loopback address given with --urls, answering under /api/ each request that the app's pages
// make, on data kept in memory for the run and seeded at start from seed.json beside it. Mails
// (password reset, account confirmation) are written to this console instead of being sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace WebApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>Builds the service with a fresh store from seed.json; Run or StartAsync starts it.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            // The app reads PascalCase names (Status, Result, FirstName...).
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            var api = app.MapGroup("/api");

            api.MapPost("user/login", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var form = await Form(ctx.Request);
                lock (store)
                {
                    var user = store.UserByEmail(form["Email"]);
                    // An empty password is Conformation's status refresh for the stored email.
                    if (user == null || (!string.IsNullOrEmpty(form["Password"]) && user.Password != form["Password"]))
                        return Refuse("Invalid email or password.");
                    return SignedIn(ctx, store, user, "Login successful.");
                }
            }));

            api.MapPost("google/login", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var form = await Form(ctx.Request);
                lock (store)
                {
                    if (string.IsNullOrEmpty(form["Email"]))
                        return Refuse("Google did not give an email address.");
                    var user = store.UserByEmail(form["Email"]) ?? store.NewUser(form["Email"], form["FirstName"], form["LastName"]);
                    return SignedIn(ctx, store, user, "Login successful.");
                }
            }));

            api.MapPost("facebook/login", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var form = await Form(ctx.Request);
                lock (store)
                {
                    var profile = store.FacebookProfiles.FirstOrDefault(p => p.AccessToken == form["AccessToken"]);
                    if (profile == null)
                        return Refuse("Facebook did not accept this sign-in.");
                    var names = SplitName(profile.Name);
                    var user = store.UserByEmail(profile.Email) ?? store.NewUser(profile.Email, names[0], names[1]);
                    return SignedIn(ctx, store, user, "Login successful.");
                }
            }));

            api.MapPost("password/reset", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var form = await Form(ctx.Request);
                lock (store)
                {
                    var user = store.UserByEmail(form["Email"]);
                    if (user == null)
                        return Refuse("No account has this email.");
                    if (!user.Confirmed && form["ResetEmailSent"] != "true")
                    {
                        var code = Guid.NewGuid().ToString("N");
                        store.ConfirmCodes[code] = user.Id;
                        Mail(user.Email, "Confirm your account", "Follow this link to confirm your account: "
                            + ctx.Request.Scheme + "://" + ctx.Request.Host + "/api/user/confirm/" + code);
                        return Answer("A confirmation email has been sent to " + user.Email + ".");
                    }
                    user.Password = Guid.NewGuid().ToString("N").Substring(0, 8);
                    Mail(user.Email, "Your password was reset", "Sign in with this new password: " + user.Password);
                    return Answer("A password reset email has been sent to " + user.Email + ".");
                }
            }));

            api.MapGet("user/confirm/{code}", (string code) =>
            {
                lock (store)
                {
                    if (!store.ConfirmCodes.TryGetValue(code, out var userId))
                        return Refuse("This confirmation link is not valid.");
                    store.ConfirmCodes.Remove(code);
                    store.Users.First(u => u.Id == userId).Confirmed = true;
                    return Answer("Your account is confirmed.");
                }
            });

            api.MapPost("profile/update", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var form = await Form(ctx.Request);
                lock (store)
                {
                    var user = store.UserByEmail(form["Email"]);
                    if (user == null)
                        return Refuse("No account has this email.");
                    var state = store.States.FirstOrDefault(s => s.Id.ToString() == form["StateId"]);
                    if (state == null)
                        return Refuse("Please choose a state.");
                    var names = SplitName(form["FullName"]);
                    user.FirstName = names[0];
                    user.LastName = names[1];
                    user.CityName = form["City"];
                    user.StateName = state.Name;
                    user.Confirmed = true;
                    return SignedIn(ctx, store, user, "Profile updated.");
                }
            }));

            api.MapPost("user/logout", (HttpContext ctx) => WithUser(ctx, store, user =>
            {
                store.Tokens.Remove(ctx.Request.Headers["Token"]);
                return Answer("You have been logged out.");
            }));

            api.MapGet("state/all", () => Answer("States.", store.States));

            api.MapGet("userrole", (HttpContext ctx) => WithUser(ctx, store, user =>
            {
                var roles = store.Employees.Where(e => e.EmployeeUserId == user.Id).Select(e => e.RoleId).ToList();
                int roleId = roles.Contains(1) ? 1 : roles.Contains(2) ? 2 : 0;
                var name = store.Roles.FirstOrDefault(r => r.RoleId == roleId)?.RoleName ?? "No role";
                return Answer("Role.", new Role { RoleId = roleId, RoleName = name });
            }));

            api.MapGet("userrole/business", (HttpContext ctx) => WithUser(ctx, store, user => Answer("Roles.", store.Roles)));

            api.MapGet("mybusiness/asadminormanager", (HttpContext ctx) => WithUser(ctx, store, user =>
                Answer("Businesses.", store.Businesses.Where(b => store.RoleIn(user.Id, b.Id) == 1)
                    .Select(b => new { b.Id, b.BusinessName }).ToList())));

            api.MapGet("mybusiness/{pagesize:int}/{page:int}/{orderby}", (HttpContext ctx, int pagesize, int page, string orderby) => WithUser(ctx, store, user =>
            {
                var items = store.Businesses.Where(b => store.RoleIn(user.Id, b.Id) != 0);
                items = orderby == "name" ? items.OrderBy(b => b.BusinessName) : items.OrderBy(b => b.Id);
                return Answer("Businesses.", new { Items = Page(items, pagesize, page).Select(b => new { b.Id, b.BusinessName }).ToList() });
            }));

            api.MapDelete("business/delete/{id:int}", (HttpContext ctx, int id) => WithUser(ctx, store, user =>
            {
                if (store.RoleIn(user.Id, id) != 1)
                    return Refuse("Only the business's admin can delete it.");
                store.Businesses.RemoveAll(b => b.Id == id);
                store.Employees.RemoveAll(e => e.BusinessId == id);
                return Answer("Business deleted.");
            }));

            api.MapGet("employee/joinbusiness", (HttpContext ctx) => WithUser(ctx, store, user => Answer("Join code.", new { user.QRCode })));

            api.MapGet("employee/verifyqrcode/{code}", (HttpContext ctx, string code) => WithUser(ctx, store, user =>
            {
                var employee = store.Users.FirstOrDefault(u => u.QRCode == code);
                if (employee == null)
                    return Refuse("This code belongs to no user.");
                return Answer("Code verified.", new { EmployeeConsumerId = employee.Id });
            }));

            api.MapPost("employee/create", (Func<HttpContext, Task<IResult>>)(ctx => WithEmployeeForm(ctx, store, (user, form, record) =>
            {
                if (record != null)
                    return Refuse("This user is already an employee of this business.");
                store.Employees.Add(new Employee
                {
                    Id = store.Employees.Select(e => e.Id).DefaultIfEmpty(0).Max() + 1,
                    BusinessId = form.BusinessId,
                    EmployeeUserId = form.EmployeeUserId,
                    EmployeeName = form.EmployeeName,
                    RoleId = form.RoleId
                });
                return Answer("Employee added.");
            })));

            api.MapPost("employee/update", (Func<HttpContext, Task<IResult>>)(ctx => WithEmployeeForm(ctx, store, (user, form, record) =>
            {
                if (record == null)
                    return Refuse("This user is not an employee of this business.");
                record.EmployeeName = form.EmployeeName;
                record.RoleId = form.RoleId;
                return Answer("Employee updated.");
            })));

            api.MapGet("mybusiness/employee/{businessId:int}/{pagesize:int}/{page:int}/{orderby}", (HttpContext ctx, int businessId, int pagesize, int page, string orderby) => WithUser(ctx, store, user =>
            {
                if (store.RoleIn(user.Id, businessId) != 1)
                    return Refuse("Only the business's admin can see its employees.");
                var business = store.Businesses.First(b => b.Id == businessId);
                var items = store.Employees.Where(e => e.BusinessId == businessId);
                items = orderby == "name" ? items.OrderBy(e => e.EmployeeName) : items.OrderBy(e => e.Id);
                return Answer("Employees.", new
                {
                    Items = Page(items, pagesize, page).Select(e => new { e.Id, e.EmployeeUserId, e.EmployeeName, business.BusinessName, e.BusinessId, e.RoleId }).ToList()
                });
            }));

            api.MapDelete("employee/delete/{id:int}", (HttpContext ctx, int id) => WithUser(ctx, store, user =>
            {
                var record = store.Employees.FirstOrDefault(e => e.Id == id);
                if (record == null || store.RoleIn(user.Id, record.BusinessId) != 1)
                    return Refuse("Only the business's admin can delete its employees.");
                store.Employees.Remove(record);
                return Answer("Employee deleted.");
            }));

            api.MapPost("loyalty/scan", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var form = await Form(ctx.Request);
                return WithUser(ctx, store, user =>
                {
                    var business = store.WorkPlace(user.Id);
                    if (business == null)
                        return Refuse("You are not a cashier or admin of any business.");
                    if (!store.LoyaltyCodes.Any(c => c.Code == form["qrCode"]))
                        return Refuse("This loyalty code is not known.");
                    return Answer("Code verified.", new { business.AllowMultipleCredit });
                });
            }));

            api.MapPost("loyalty/submit", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var form = await Form(ctx.Request);
                return WithUser(ctx, store, user =>
                {
                    var business = store.WorkPlace(user.Id);
                    var customer = store.LoyaltyCodes.FirstOrDefault(c => c.Code == form["QRCode"]);
                    if (business == null || customer == null)
                        return Refuse("This loyalty code can't be credited here.");
                    if (!int.TryParse(form["NumberOfCredit"], out var credits) || credits < 1)
                        return Refuse("The number of credits must be at least one.");
                    if (credits > 1 && !business.AllowMultipleCredit)
                        return Refuse(business.BusinessName + " gives one credit at a time.");
                    var key = customer.Code + "/" + business.Id;
                    store.Balances[key] = store.Balances.GetValueOrDefault(key) + credits;
                    return Answer(credits + " credit(s) added for " + customer.Name + " at " + business.BusinessName
                        + ". Balance: " + store.Balances[key] + " credit(s).");
                });
            }));

            return app;
        }

        static async Task<IFormCollection> Form(HttpRequest request)
        {
            return request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
        }

        static IResult Answer(string message, object result = null)
        {
            return Results.Ok(new Envelope { Status = true, StatusCode = 200, Message = message, Result = result });
        }

        static IResult Refuse(string message)
        {
            return Results.Ok(new Envelope { Status = false, StatusCode = 400, Message = message });
        }

        /// <summary>Runs the answer for the user whose live token the request carries; 401 without one.</summary>
        static IResult WithUser(HttpContext ctx, Store store, Func<User, IResult> answer)
        {
            lock (store)
            {
                if (!store.Tokens.TryGetValue(ctx.Request.Headers["Token"].ToString(), out var userId))
                    return Results.Json(new Envelope { Status = false, StatusCode = 401, Message = "Please sign in again." }, statusCode: 401);
                return answer(store.Users.First(u => u.Id == userId));
            }
        }

        /// <summary>Reads an employee form; the caller must be the admin of its business.</summary>
        static async Task<IResult> WithEmployeeForm(HttpContext ctx, Store store, Func<User, Employee, Employee, IResult> answer)
        {
            var form = await Form(ctx.Request);
            return WithUser(ctx, store, user =>
            {
                int.TryParse(form["BusinessId"], out var businessId);
                int.TryParse(form["EmployeeConsumerId"], out var userId);
                int.TryParse(form["RoleId"], out var roleId);
                if (store.RoleIn(user.Id, businessId) != 1)
                    return Refuse("Only the business's admin can manage its employees.");
                if (!store.Users.Any(u => u.Id == userId) || !store.Roles.Any(r => r.RoleId == roleId) || string.IsNullOrWhiteSpace(form["EmployeeName"]))
                    return Refuse("Please give a known user, a role and a name.");
                var record = store.Employees.FirstOrDefault(e => e.BusinessId == businessId && e.EmployeeUserId == userId);
                var sent = new Employee { BusinessId = businessId, EmployeeUserId = userId, EmployeeName = form["EmployeeName"], RoleId = roleId };
                return answer(user, sent, record);
            });
        }

        /// <summary>Starts a session: a new token, in the Token header and in the user that Result carries.</summary>
        static IResult SignedIn(HttpContext ctx, Store store, User user, string message)
        {
            var token = Guid.NewGuid().ToString("N");
            store.Tokens[token] = user.Id;
            ctx.Response.Headers["Token"] = token;
            return Answer(message, new { user.FirstName, user.LastName, user.Email, user.CityName, user.StateName, user.Confirmed, Token = token });
        }

        static string[] SplitName(string fullName)
        {
            var parts = (fullName ?? "").Trim().Split(new[] { ' ' }, 2);
            return new[] { parts[0], parts.Length > 1 ? parts[1].Trim() : "" };
        }

        static IEnumerable<T> Page<T>(IEnumerable<T> items, int pagesize, int page)
        {
            return items.Skip(Math.Max(page - 1, 0) * pagesize).Take(pagesize);
        }

        static void Mail(string to, string subject, string body)
        {
            Console.WriteLine("MAIL to " + to + ": " + subject + Environment.NewLine + "  " + body);
        }
    }

    public class Envelope
    {
        public bool Status { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class Store
    {
        public List<State> States { get; set; }
        public List<Role> Roles { get; set; }
        public List<User> Users { get; set; }
        public List<Business> Businesses { get; set; }
        public List<Employee> Employees { get; set; }
        public List<LoyaltyCode> LoyaltyCodes { get; set; }
        public List<FacebookProfile> FacebookProfiles { get; set; }
        public Dictionary<string, int> Tokens { get; } = new Dictionary<string, int>();
        public Dictionary<string, int> ConfirmCodes { get; } = new Dictionary<string, int>();
        /// <summary>Credits by loyalty code and business, "code/businessId".</summary>
        public Dictionary<string, int> Balances { get; } = new Dictionary<string, int>();

        public User UserByEmail(string email)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public User NewUser(string email, string firstName, string lastName)
        {
            var user = new User
            {
                Id = Users.Max(u => u.Id) + 1,
                Email = email,
                FirstName = firstName,
                LastName = lastName,
                QRCode = "JOIN-" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant()
            };
            Users.Add(user);
            return user;
        }

        /// <summary>The user's role in the business: 1 admin, 2 cashier, 0 none.</summary>
        public int RoleIn(int userId, int businessId)
        {
            return Employees.FirstOrDefault(e => e.EmployeeUserId == userId && e.BusinessId == businessId)?.RoleId ?? 0;
        }

        /// <summary>The first business where the user is cashier or admin, where loyalty credits are given.</summary>
        public Business WorkPlace(int userId)
        {
            return Businesses.OrderBy(b => b.Id).FirstOrDefault(b => RoleIn(userId, b.Id) != 0);
        }
    }

    public class State { public int Id { get; set; } public string Name { get; set; } }
    public class Role { public int RoleId { get; set; } public string RoleName { get; set; } }
    public class Business { public int Id { get; set; } public string BusinessName { get; set; } public bool AllowMultipleCredit { get; set; } }
    public class Employee { public int Id { get; set; } public int BusinessId { get; set; } public int EmployeeUserId { get; set; } public string EmployeeName { get; set; } public int RoleId { get; set; } }
    public class LoyaltyCode { public string Code { get; set; } public string Name { get; set; } }
    public class FacebookProfile { public string AccessToken { get; set; } public string Id { get; set; } public string Name { get; set; } public string Email { get; set; } }

    public class User
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string CityName { get; set; }
        public string StateName { get; set; }
        public bool Confirmed { get; set; }
        /// <summary>The user's own join code, which an admin scans to add them as an employee.</summary>
        public string QRCode { get; set; }
    }
}
