// Stands in for the Sacco's server: every route of ../../../shared/API.md under /api/.
// In a test process:
//   var app = SaccoServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
//   await app.StartAsync();
//   var api = SaccoServer.ApiBase(app);   // "http://127.0.0.1:<port>/api/"
// Each Build loads its own fresh copy of seed.json, so data (members, loans, codes, tokens) belongs
// to that app; SmsOutbox is one per process.
using System.Globalization;
using SaccoMobileApp.Models;

namespace SaccoApi;

public static class SaccoServer
{
    private const string NotActivated = "Your account is not activated yet. Activate it with your member number and ID number first.";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.Configure<RouteHandlerOptions>(o => o.ThrowOnBadRequest = true);
        var app = builder.Build();
        var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        // member-app/* and the loan STK push need a token; the token, not X-Company-ID, picks the Sacco.
        app.Use(async (ctx, next) =>
        {
            var path = ctx.Request.Path;
            if (path.StartsWithSegments("/api/member-app", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/api/payments/mpesa/stkpush", StringComparison.OrdinalIgnoreCase))
            {
                Session? session;
                lock (store) session = store.SessionFor(ctx.Request.Headers.Authorization);
                if (session == null)
                {
                    ctx.Response.StatusCode = 401;
                    await ctx.Response.WriteAsJsonAsync(new ApiResponse { Message = "Your session has expired. Please log in again." });
                    return;
                }
                ctx.Items[typeof(Session)] = session;
            }
            try
            {
                await next();
            }
            catch (BadHttpRequestException) when (!ctx.Response.HasStarted)
            {
                ctx.Response.StatusCode = 400;
                await ctx.Response.WriteAsJsonAsync(new ApiResponse { Message = "The request could not be read." });
            }
        });

        var api = app.MapGroup("/api");
        MapPublic(api, store);
        MapMember(api, store);
        return app;
    }

    // The bound address of a started app, with /api/ added, e.g. "http://127.0.0.1:5080/api/".
    public static string ApiBase(WebApplication app) => app.Urls.First().TrimEnd('/') + "/api/";

    private static void MapPublic(RouteGroupBuilder api, Store store)
    {
        api.MapPost("/auth/member/identify", (IdentifyRequest r) => store.Run(() =>
        {
            if (Store.Phone9(r.PhoneNumber) == "") return Fail(400, "Enter a valid phone number.");
            var mine = store.Saccos.Where(s => s.ByPhone(r.PhoneNumber) != null).ToList();
            var choices = (mine.Count > 0 ? mine : store.Saccos)
                .Select(s => new SaccoChoiceDto { CompanyId = s.Id.ToString(), CompanyName = s.Name, LogoBase64 = s.LogoBase64 })
                .ToList();
            return Ok(choices, mine.Count > 0 ? "Choose your Sacco." : "This number is not a member of any Sacco yet. Choose one to join.");
        }));

        api.MapGet("/company/profile", (HttpContext ctx) => store.Run(() =>
            store.FindSacco(ctx.Request.Headers["X-Company-ID"].ToString()) is { } s
                ? Ok(new CompanyProfileDto { CompanyId = s.Id, CompanyName = s.Name, LogoBase64 = s.LogoBase64 })
                : Fail(404, "Sacco not found.")));

        api.MapPost("/auth/login/member/initiate", (MemberLoginRequest r) => store.Run(() =>
        {
            if (store.FindSacco(r.CompanyId) is not { } s) return Fail(404, "Sacco not found.");
            var m = s.ByPhone(r.PhoneNumber);
            if (m is { Activated: false }) return Fail(403, NotActivated);
            if (m == null || m.Pin != r.Pin) return Fail(400, "Invalid phone number or PIN.");
            store.SendCode(s, m, "login");
            return Ok($"A verification code has been sent to {Mask(m.Phone)}.");
        }));

        api.MapPost("/auth/login/member/verify", (OtpVerificationRequest r) => store.Run(() =>
        {
            if (store.FindSacco(r.CompanyId) is not { } s) return Fail(404, "Sacco not found.");
            var m = s.ByPhone(r.PhoneNumber);
            if (m is not { Activated: true } || !store.TakeCode(s, m.Phone, "login", r.Otp)) return Fail(400, "Invalid or expired code.");
            return Ok(new JwtResponse { Token = store.IssueToken(s, m), MemberNo = m.MemberNo }, "Logged in.");
        }));

        api.MapPost("/auth/onboarding/member/initiate", (MemberActivationRequest r) => store.Run(() =>
        {
            if (store.FindSacco(r.CompanyId) is not { } s) return Fail(404, "Sacco not found.");
            var m = s.ByNo(r.MemberNo);
            if (m == null || m.IdNo != r.IdNo?.Trim()) return Fail(400, "The member number and ID number do not match our records.");
            if (m.Activated) return Fail(409, "This account is already activated. Log in with your PIN.");
            store.SendCode(s, m, "activation");
            return Ok($"A verification code has been sent to {Mask(m.Phone)}.");
        }));

        api.MapPost("/auth/onboarding/member/complete", (CompleteActivationRequest r) => store.Run(() =>
        {
            if (store.FindSacco(r.CompanyId) is not { } s) return Fail(404, "Sacco not found.");
            if (s.ByNo(r.MemberNo) is not { } m) return Fail(404, "Member not found.");
            if (m.Activated) return Fail(409, "This account is already activated. Log in with your PIN.");
            if (!ValidPin(r.NewPin)) return Fail(400, "The PIN must be 4 to 6 digits.");
            if (!store.TakeCode(s, m.Phone, "activation", r.Otp)) return Fail(400, "Invalid or expired code.");
            m.Pin = r.NewPin;
            m.Activated = true;
            return Ok("Your account is activated. You can now log in with your PIN.");
        }));

        api.MapPost("/auth/member/pin-reset/initiate", (PinResetInitiateRequest r) => store.Run(() =>
        {
            if (store.FindSacco(r.CompanyId) is not { } s) return Fail(404, "Sacco not found.");
            if (s.ByPhone(r.PhoneNumber) is not { } m) return Fail(404, $"No member of {s.Name} has this phone number.");
            if (!m.Activated) return Fail(403, NotActivated);
            store.SendCode(s, m, "pin-reset");
            return Ok($"A verification code has been sent to {Mask(m.Phone)}.");
        }));

        api.MapPost("/auth/member/pin-reset/complete", (PinResetCompleteRequest r) => store.Run(() =>
        {
            if (store.FindSacco(r.CompanyId) is not { } s) return Fail(404, "Sacco not found.");
            if (s.ByPhone(r.PhoneNumber) is not { Activated: true } m) return Fail(400, "Invalid or expired code.");
            if (!ValidPin(r.NewPin)) return Fail(400, "The PIN must be 4 to 6 digits.");
            if (!store.TakeCode(s, m.Phone, "pin-reset", r.Otp)) return Fail(400, "Invalid or expired code.");
            m.Pin = r.NewPin;
            return Ok("Your PIN has been reset. You can now log in.");
        }));

        api.MapPost("/auth/register/member", (MemberRegistrationRequest r) => store.Run(() =>
        {
            if (store.FindSacco(r.CompanyId) is not { } s) return Fail(404, "Sacco not found.");
            var idNo = r.IdNo?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(r.FirstName) || string.IsNullOrWhiteSpace(r.LastName) || idNo == "")
                return Fail(400, "First name, last name and ID number are required.");
            if (Store.Msisdn(r.PhoneNumber) == null) return Fail(400, "Enter a valid Kenyan mobile number.");
            if (!ValidEmail(r.Email)) return Fail(400, "Enter a valid email address.");
            if (r.DateOfBirth == default) return Fail(400, "Enter your date of birth.");
            if (r.DateOfBirth.Date > Store.Today.AddYears(-18)) return Fail(400, "You must be at least 18 years old to join.");
            if (s.Members.Any(m => m.IdNo == idNo) || s.Applications.Any(a => a.IdNo == idNo))
                return Fail(409, $"A member or applicant of {s.Name} already has this ID number.");
            if (s.ByPhone(r.PhoneNumber) != null || s.Applications.Any(a => Store.SamePhone(a.Phone, r.PhoneNumber)))
                return Fail(409, $"A member or applicant of {s.Name} already has this phone number.");
            var application = new Application
            {
                Id = Guid.NewGuid(), FirstName = r.FirstName.Trim(), LastName = r.LastName.Trim(), IdNo = idNo,
                Phone = r.PhoneNumber.Trim(), Email = r.Email?.Trim(), DateOfBirth = Store.Day(r.DateOfBirth), Gender = r.Gender
            };
            s.Applications.Add(application);
            return Ok(new SelfRegistrationResponse { ApplicationId = application.Id }, "Application received. Pay the registration fee to complete it.");
        }));

        api.MapPost("/payments/mpesa/register", (StkPushRequestDto r) => store.Run(() =>
            store.Saccos.FirstOrDefault(s => s.Applications.Any(a => a.Id == r.ApplicationId)) is { } s
                ? Push(store, s, "REG_FEE", r.Amount, r.PhoneNumber, applicationId: r.ApplicationId)
                : Fail(404, "Registration application not found.")));
    }

    private static void MapMember(RouteGroupBuilder api, Store store)
    {
        var me = api.MapGroup("/member-app");

        me.MapGet("/loans", (HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            return Results.Ok(s.Loans.Where(l => l.MemberNo == m.MemberNo)
                .Select(l => new LoanItemDto { LoanId = l.Id, LoanProduct = s.ProductOf(l.ProductCode)?.Name ?? l.ProductCode, Status = l.Status, Amount = l.Amount, Balance = l.Balance })
                .ToList());
        }));

        me.MapGet("/loans/eligible", (HttpContext ctx) => store.Run(() => Results.Ok(Me(ctx).Sacco.Eligible(Me(ctx).Member))));

        me.MapGet("/loans/{id:int}/full-statement", (int id, HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            if (s.LoanOf(m, id) is not { } l) return Fail(404, "Loan not found.");
            var balance = 0m;
            return Ok(new LoanStatementDto
            {
                Summary = new LoanStatementSummaryDto
                {
                    LoanType = s.ProductOf(l.ProductCode)?.Name ?? l.ProductCode, LoanProductCode = l.ProductCode,
                    PrincipalAmount = l.Amount, Status = l.Status, CurrentBalance = l.Balance
                },
                Transactions = l.Transactions.OrderBy(t => t.Date)
                    .Select(t => new LoanStatementLineDto { TranDate = t.Date, Description = t.Description, Debit = t.Debit, Credit = t.Credit, Balance = balance += t.Debit - t.Credit })
                    .ToList(),
                Guarantors = l.Guarantors
                    .Select(g => new LoanStatementGuarantorDto { GuarantorId = g.MemberNo, GuarantorName = s.ByNo(g.MemberNo)?.Name ?? g.MemberNo, ApprovalStatus = g.Status, AmountGuaranteed = g.Amount })
                    .ToList()
            });
        }));

        me.MapPost("/loans/check-guarantor", (CheckGuarantorRequestDto r, HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            if (s.LoanOf(m, r.LoanApplicationId) is not { } l) return Fail(404, "Loan not found.");
            var g = s.ByPhone(r.PhoneNumber);
            var limit = g == null ? 0 : s.FreeDeposits(g);
            var why = g == null ? $"No member of {s.Name} has this phone number."
                : g == m ? "You cannot guarantee your own loan."
                : l.Guarantors.Any(x => x.MemberNo == g.MemberNo) ? $"{g.Name} already guarantees this loan."
                : limit <= 0 ? $"{g.Name} has no free deposits to guarantee with."
                : null;
            var data = new CheckGuarantorResponseDto
            {
                IsEligible = why == null, MemberName = g?.Name, MemberNo = g?.MemberNo, MaxGuarantorshipAmount = why == null ? limit : 0,
                Message = why ?? $"{g!.Name} can guarantee up to {Kes(limit)}."
            };
            return why == null ? Ok(data) : Results.Json(new ApiResponse<CheckGuarantorResponseDto> { Message = why, Data = data }, statusCode: 400);
        }));

        me.MapPost("/loans/{id:int}/guarantors", (int id, AddGuarantorsRequestDto r, HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            if (s.LoanOf(m, id) is not { } l) return Fail(404, "Loan not found.");
            if (l.Status != "PendingGuarantors") return Fail(400, $"Guarantors can only be added while the loan is PendingGuarantors; this loan is {l.Status}.");
            if (r.Guarantors is not { Count: > 0 }) return Fail(400, "Add at least one guarantor.");
            var adding = new List<Guarantee>();
            foreach (var e in r.Guarantors)
            {
                if (s.ByNo(e.GuarantorMemberNo) is not { } g) return Fail(404, $"{e.GuarantorMemberNo} is not a member of {s.Name}.");
                if (g == m) return Fail(400, "You cannot guarantee your own loan.");
                if (l.Guarantors.Concat(adding).Any(x => x.MemberNo == g.MemberNo)) return Fail(409, $"{g.Name} already guarantees this loan.");
                if (e.AmountGuaranteed <= 0) return Fail(400, "Each amount guaranteed must be more than zero.");
                var limit = s.FreeDeposits(g);
                if (e.AmountGuaranteed > limit) return Fail(400, $"Amount exceeds the guarantor's limit of {Kes(limit)} for {g.Name}.");
                adding.Add(new Guarantee { MemberNo = g.MemberNo, Amount = e.AmountGuaranteed });
            }
            l.Guarantors.AddRange(adding);
            return Ok(new LoanApplicationResponseDto { LoanId = l.Id }, $"{adding.Count} guarantor(s) added. They will be asked to approve.");
        }));

        me.MapPost("/loans/apply", (ApplyLoanRequest r, HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            if (s.ProductOf(r.ProductCode) is not { } p) return Fail(404, "Unknown loan product.");
            if (s.Eligible(m).FirstOrDefault(e => e.ProductCode == p.Code) is not { } e) return Fail(400, $"You do not qualify for a {p.Name} yet.");
            if (r.Amount <= 0 || r.Amount > e.GrossMaxEligible) return Fail(400, $"The amount must be more than zero and at most {Kes(e.GrossMaxEligible)}.");
            if (r.RepaymentPeriodMonths < 1 || r.RepaymentPeriodMonths > e.MaxRepaymentPeriod) return Fail(400, $"The period must be between 1 and {e.MaxRepaymentPeriod} months.");
            var loan = store.NewLoan(s, m, p.Code, r.Amount, r.RepaymentPeriodMonths, null);
            return Ok(new LoanApplicationResponseDto { LoanId = loan.Id }, "Loan application received. Add guarantors to proceed.");
        }));

        me.MapPost("/loans/topup", (LoanTopUpRequestDto r, HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            if (s.LoanOf(m, r.OriginalLoanId) is not { } l) return Fail(404, "Loan not found.");
            if (l.Status != "Disbursed") return Fail(400, $"Only a disbursed loan can be topped up; this loan is {l.Status}.");
            if (s.Eligible(m).FirstOrDefault(e => e.ProductCode == l.ProductCode) is not { } e) return Fail(400, "This loan's product is not open to you for a top-up.");
            var balance = l.Balance;
            if (r.NewTotalAmount <= balance) return Fail(400, $"The new total must be more than the current balance of {Kes(balance)}.");
            if (r.NewTotalAmount > e.GrossMaxEligible) return Fail(400, $"The new total cannot exceed the maximum eligible of {Kes(e.GrossMaxEligible)}.");
            if (r.RepaymentPeriodMonths < 1 || r.RepaymentPeriodMonths > e.MaxRepaymentPeriod) return Fail(400, $"The period must be between 1 and {e.MaxRepaymentPeriod} months.");
            var loan = store.NewLoan(s, m, l.ProductCode, r.NewTotalAmount, r.RepaymentPeriodMonths, l.Id);
            return Ok(new LoanApplicationResponseDto { LoanId = loan.Id },
                $"Top-up application received: {Kes(r.NewTotalAmount - balance)} after clearing the balance of {Kes(balance)}. Add guarantors to proceed.");
        }));

        api.MapPost("/payments/mpesa/stkpush", (StkPushRequestDto r, HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            if (!string.IsNullOrWhiteSpace(r.MemberNo) && s.ByNo(r.MemberNo) != m) return Fail(403, "You can only pay for your own account.");
            if (r.LoanApplicationId is { } id)
            {
                if (s.LoanOf(m, id) is not { } l) return Fail(404, "Loan not found.");
                if (l.Balance <= 0) return Fail(400, "This loan has no balance to repay.");
                if (r.Amount > l.Balance) return Fail(400, $"The amount exceeds the loan balance of {Kes(l.Balance)}.");
            }
            else if (r.Purpose == "LOAN_REPAYMENT") return Fail(400, "Choose the loan to repay.");
            return Push(store, s, string.IsNullOrWhiteSpace(r.Purpose) ? "PAYMENT" : r.Purpose, r.Amount, r.PhoneNumber, m.MemberNo, loanId: r.LoanApplicationId);
        }));

        foreach (var path in new[] { "/contribution-accounts", "/contributions/accounts" })
            me.MapGet(path, (HttpContext ctx) => store.Run(() =>
                Ok(Me(ctx).Sacco.Accounts.Select(a => new ContributionAccountDto { Id = a.Id, Code = a.Code, Name = a.Name }).ToList())));

        // An "Opening Balance" row at from (everything before it), then the entries from..to with
        // running balances.
        me.MapGet("/contributions/statement", (HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            var q = ctx.Request.Query;
            if (!DateTime.TryParse(q["from"], CultureInfo.InvariantCulture, out var from) || !DateTime.TryParse(q["to"], CultureInfo.InvariantCulture, out var to))
                return Fail(400, "Give the from and to dates as yyyy-MM-dd.");
            (from, to) = (Store.Day(from), Store.Day(to));
            if (from > to) return Fail(400, "The start date is after the end date.");
            var code = q["accountCode"].ToString().Trim();
            if (s.Accounts.FirstOrDefault(a => string.Equals(a.Code, code, StringComparison.OrdinalIgnoreCase)) is not { } account)
                return Fail(404, "Unknown contribution account.");
            var entries = m.Contributions.Where(t => t.Code == account.Code).OrderBy(t => t.Date).ToList();
            var balance = entries.Where(t => t.Date < from).Sum(t => t.Credit - t.Debit);
            var rows = new List<StatementEntry> { new() { TransDate = from, Description = "Opening Balance", Balance = balance } };
            rows.AddRange(entries.Where(t => t.Date >= from && t.Date < to.AddDays(1))
                .Select(t => new StatementEntry { TransDate = t.Date, Description = t.Description, Debit = t.Debit, Credit = t.Credit, Balance = balance += t.Credit - t.Debit }));
            return Results.Ok(rows);
        }));

        me.MapPost("/billing/deposit/initiate", (DepositRequest r, HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            if (s.Accounts.FirstOrDefault(a => a.Id == r.ContributionAccountId) is not { } account) return Fail(404, "Unknown contribution account.");
            var target = string.IsNullOrWhiteSpace(r.TargetMemberNo) ? m : s.ByNo(r.TargetMemberNo);
            if (target == null) return Fail(404, $"{r.TargetMemberNo!.Trim()} is not a member of {s.Name}.");
            return Push(store, s, $"DEPOSIT {account.Code}", r.Amount, r.PhoneNumber, target.MemberNo, accountId: account.Id);
        }));

        me.MapPost("/billing/registration/initiate", (RegistrationFeeRequest r, HttpContext ctx) => store.Run(() =>
        {
            var s = Me(ctx).Sacco;
            return s.Applications.Any(a => a.Id == r.RegistrationApplicationId)
                ? Push(store, s, "REG_FEE", r.Amount, r.PhoneNumber, applicationId: r.RegistrationApplicationId)
                : Fail(404, "Registration application not found.");
        }));

        me.MapGet("/profile", (HttpContext ctx) => store.Run(() =>
        {
            var m = Me(ctx).Member;
            return Results.Ok(new MemberProfileDto
            {
                MemberName = m.Name, MemberNo = m.MemberNo, IdNo = m.IdNo, Email = m.Email, PhoneNumber = m.Phone, Status = "Active",
                JoinDate = m.JoinDate, DateOfBirth = m.DateOfBirth, Gender = m.Gender, PhotoBase64 = m.PhotoBase64
            });
        }));

        // A null field keeps what is stored; an empty photo removes it.
        me.MapPost("/profile/update", (UpdateProfileRequestDto r, HttpContext ctx) => store.Run(() =>
        {
            var (s, m) = Me(ctx);
            var idNo = r.IdNo?.Trim() ?? "";
            if (idNo == "") return Fail(400, "The ID number is required.");
            if (s.Members.Any(x => x != m && x.IdNo == idNo)) return Fail(409, "Another member already has this ID number.");
            if (!ValidEmail(r.Email)) return Fail(400, "Enter a valid email address.");
            if (r.DateOfBirth.Date > Store.Today) return Fail(400, "The date of birth cannot be in the future.");
            if (r.PhotoBase64 is { Length: > 0 } photo && !Convert.TryFromBase64String(photo, new byte[photo.Length], out _))
                return Fail(400, "The photo could not be read.");
            m.IdNo = idNo;
            if (r.Email != null) m.Email = r.Email.Trim() is { Length: > 0 } email ? email : null;
            if (r.DateOfBirth != default) m.DateOfBirth = Store.Day(r.DateOfBirth);
            if (r.Gender != null) m.Gender = r.Gender;
            if (r.PhotoBase64 != null) m.PhotoBase64 = r.PhotoBase64 == "" ? null : r.PhotoBase64;
            return Ok("Profile updated.");
        }));
    }

    // M-Pesa is not rebuilt: the push is only recorded as pending; nothing is ever paid and no balance moves.
    private static IResult Push(Store store, Sacco s, string purpose, decimal amount, string? phone,
        string? memberNo = null, Guid? applicationId = null, int? loanId = null, int? accountId = null)
    {
        if (amount <= 0) return Fail(400, "The amount must be more than zero.");
        if (Store.Msisdn(phone) is not { } msisdn) return Fail(400, "Enter a valid M-Pesa phone number.");
        // Unlike a real M-Pesa STK push, no prompt reaches the handset and no result callback ever
        // arrives. The push stays in Pushes as pending for good.
        store.Pushes.Add(new StkPush(s.Id, purpose, msisdn, amount, memberNo, applicationId, loanId, accountId));
        Console.WriteLine($"M-Pesa STK push to {msisdn}: KES {Kes(amount)} for {purpose} ({s.Name}), left pending");
        // The reply always reports success, with a fixed CustomerMessage, once the amount and
        // phone number pass. A real push can be refused at this step.
        return Ok(new StkPushInitResultDto { CustomerMessage = "Success. Request accepted for processing" },
            "M-Pesa prompt sent. Enter your M-Pesa PIN on your phone to complete the payment.");
    }

    private static Session Me(HttpContext ctx) => (Session)ctx.Items[typeof(Session)]!;

    private static IResult Ok(string message) => Results.Ok(new ApiResponse { Success = true, Message = message });

    private static IResult Ok<T>(T data, string? message = null) => Results.Ok(new ApiResponse<T> { Success = true, Message = message, Data = data });

    private static IResult Fail(int status, string message) => Results.Json(new ApiResponse { Message = message }, statusCode: status);

    private static string Kes(decimal amount) => amount.ToString("N2", CultureInfo.InvariantCulture);

    private static string Mask(string phone) => phone.Length > 6 ? phone[..4] + new string('*', phone.Length - 7) + phone[^3..] : phone;

    private static bool ValidPin(string? pin) => pin is { Length: >= 4 and <= 6 } && pin.All(char.IsDigit);

    private static bool ValidEmail(string? email) => string.IsNullOrWhiteSpace(email) || (email.Contains('@') && !email.Trim().Contains(' '));

    // Bodies the app sends without a model of its own.
    private sealed record IdentifyRequest(string? PhoneNumber);
    private sealed record ApplyLoanRequest(string? ProductCode, decimal Amount, int RepaymentPeriodMonths);
    private sealed record DepositRequest(int ContributionAccountId, string? TargetMemberNo, decimal Amount, string? PhoneNumber);
    private sealed record RegistrationFeeRequest(Guid RegistrationApplicationId, decimal Amount, string? PhoneNumber);
}
