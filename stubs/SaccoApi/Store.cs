// Stands in for the Sacco's server: its data, held in memory and seeded from seed.json, and the rules
// the routes share (phone matching, one-time codes, tokens, deposits, guarantees, loan limits).
// Every route runs under Run, one request at a time, so nothing here takes locks of its own.
using System.Security.Cryptography;
using System.Text.Json;
using SaccoMobileApp.Models;

namespace SaccoApi;

public sealed class Store
{
    public List<Sacco> Saccos { get; set; } = new();
    public List<StkPush> Pushes { get; } = new();
    private readonly Dictionary<string, Session> _tokens = new();
    private readonly List<OneTimeCode> _codes = new();

    private static readonly JsonSerializerOptions SeedJson = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    public static Store Load(string path)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), SeedJson)!;
        foreach (var sacco in store.Saccos)
        {
            foreach (var m in sacco.Members)
            {
                m.JoinDate ??= Today.AddMonths(-m.JoinedMonthsAgo);
                m.Contributions.ForEach(t => t.Date = t.DateFromOffsets());
            }
            foreach (var l in sacco.Loans) l.Transactions.ForEach(t => t.Date = t.DateFromOffsets());
        }
        return store;
    }

    // Dates carry no time zone (Unspecified), so they travel as plain "yyyy-MM-ddT00:00:00".
    public static DateTime Day(DateTime d) => DateTime.SpecifyKind(d.Date, DateTimeKind.Unspecified);
    public static DateTime Today => Day(DateTime.Today);

    public IResult Run(Func<IResult> handler)
    {
        lock (this) return handler();
    }

    public Sacco? FindSacco(string? id) =>
        Guid.TryParse(id?.Trim(), out var g) ? Saccos.FirstOrDefault(s => s.Id == g) : null;

    // Phones match on their last 9 digits, so 0712345678, 254712345678 and +254 712 345 678 are one.
    public static string Phone9(string? phone)
    {
        var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
        return digits.Length >= 9 ? digits[^9..] : "";
    }

    public static bool SamePhone(string? a, string? b) => Phone9(a) is { Length: 9 } p && p == Phone9(b);

    // The 2547XXXXXXXX / 2541XXXXXXXX form M-Pesa wants, or null when it is no Kenyan mobile number.
    public static string? Msisdn(string? phone)
    {
        var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
        var ok = digits.Length == 9 || (digits.Length == 10 && digits[0] == '0') || (digits.Length == 12 && digits.StartsWith("254"));
        return ok && digits[^9] is '7' or '1' ? "254" + digits[^9..] : null;
    }

    // A new code replaces any earlier one for the same phone, Sacco and purpose; it lasts 5 minutes
    // and 5 wrong tries void it.
    public void SendCode(Sacco sacco, Member member, string purpose)
    {
        var phone = Phone9(member.Phone);
        _codes.RemoveAll(c => c.Sacco == sacco.Id && c.Phone == phone && c.Purpose == purpose);
        var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
        _codes.Add(new OneTimeCode(sacco.Id, phone, purpose, code, DateTimeOffset.UtcNow.AddMinutes(5)));
        SmsOutbox.Send(member.Phone, $"<#> Your {sacco.Name} code is {code}");
    }

    // True once for the last code sent to that phone for that purpose; a used code is gone.
    public bool TakeCode(Sacco sacco, string? phone, string purpose, string? value)
    {
        var code = _codes.FirstOrDefault(c => c.Sacco == sacco.Id && c.Phone == Phone9(phone) && c.Purpose == purpose);
        if (code == null) return false;
        var expired = code.Expires <= DateTimeOffset.UtcNow;
        var right = !expired && code.Value == value?.Trim();
        if (right || expired || ++code.Tries >= 5) _codes.Remove(code);
        return right;
    }

    // Tokens are random opaque strings naming one member of one Sacco; they last as long as the process.
    public string IssueToken(Sacco sacco, Member member)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        _tokens[token] = new Session(sacco, member);
        return token;
    }

    public Session? SessionFor(string? authorization) =>
        authorization is { Length: > 7 } a && a.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            && _tokens.TryGetValue(a[7..].Trim(), out var session) ? session : null;

    public Loan NewLoan(Sacco sacco, Member member, string productCode, decimal amount, int months, int? topUpOf)
    {
        var loan = new Loan
        {
            Id = Saccos.SelectMany(s => s.Loans).Select(l => l.Id).DefaultIfEmpty(100).Max() + 1,
            MemberNo = member.MemberNo, ProductCode = productCode, Amount = amount, PeriodMonths = months,
            Status = "PendingGuarantors", TopUpOf = topUpOf
        };
        sacco.Loans.Add(loan);
        return loan;
    }
}

public sealed class Sacco
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? LogoBase64 { get; set; }
    public List<Account> Accounts { get; set; } = new();
    public List<Product> Products { get; set; } = new();
    public List<Member> Members { get; set; } = new();
    public List<Loan> Loans { get; set; } = new();
    public List<Application> Applications { get; set; } = new();

    public Member? ByPhone(string? phone) => Members.FirstOrDefault(m => Store.SamePhone(m.Phone, phone));

    public Member? ByNo(string? memberNo) =>
        Members.FirstOrDefault(m => string.Equals(m.MemberNo, memberNo?.Trim(), StringComparison.OrdinalIgnoreCase));

    public Product? ProductOf(string? code) =>
        Products.FirstOrDefault(p => string.Equals(p.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));

    public Loan? LoanOf(Member member, int id) => Loans.FirstOrDefault(l => l.Id == id && l.MemberNo == member.MemberNo);

    public decimal Deposits(Member member) =>
        member.Contributions.Where(t => Accounts.Any(a => a.Deposits && a.Code == t.Code)).Sum(t => t.Credit - t.Debit);

    // Free deposits: deposits less what the member already guarantees on loans not cleared.
    public decimal FreeDeposits(Member member) => Math.Max(0, Deposits(member) - Loans
        .Where(l => l.Status is not ("Cleared" or "Rejected"))
        .SelectMany(l => l.Guarantors)
        .Where(g => g.MemberNo == member.MemberNo && g.Status != "Declined")
        .Sum(g => g.Amount));

    // The stand-in's loan limit: GrossMaxEligible = deposits x the product's multiplier, less what the
    // member still owes on disbursed loans of other products, capped at the product's ceiling. Products
    // that come to nothing are not offered. A top-up is held to its own product's limit, since the new
    // total replaces that loan.
    public List<EligibleLoanDto> Eligible(Member member)
    {
        var deposits = Deposits(member);
        var owing = Loans.Where(l => l.MemberNo == member.MemberNo && l.Status == "Disbursed").ToList();
        return Products
            .Select(p => new EligibleLoanDto
            {
                ProductCode = p.Code, ProductName = p.Name, MaxRepaymentPeriod = p.MaxPeriod,
                GrossMaxEligible = Math.Min(p.Ceiling, deposits * p.Multiplier - owing.Where(l => l.ProductCode != p.Code).Sum(l => l.Balance))
            })
            .Where(e => e.GrossMaxEligible > 0)
            .ToList();
    }
}

public sealed class Account
{
    public int Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Deposits { get; set; }
}

public sealed class Product
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public decimal Multiplier { get; set; }
    public decimal Ceiling { get; set; }
    public int MaxPeriod { get; set; }
}

public sealed class Member
{
    public string MemberNo { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string IdNo { get; set; } = "";
    public string Phone { get; set; } = "";
    public string? Email { get; set; }
    public string? Pin { get; set; }
    public bool Activated { get; set; }
    public int JoinedMonthsAgo { get; set; }
    public DateTime? JoinDate { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string? Gender { get; set; }
    public string? PhotoBase64 { get; set; }
    public List<Txn> Contributions { get; set; } = new();
    public string Name => $"{FirstName} {LastName}";
}

// One entry of a contribution account (Code names the account) or of a loan. Credits raise a
// contribution balance; debits raise a loan balance.
public sealed class Txn
{
    public string? Code { get; set; }
    public int MonthsAgo { get; set; }
    public int DaysAgo { get; set; }
    public DateTime Date { get; set; }
    public string Description { get; set; } = "";
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public DateTime DateFromOffsets() => Date != default ? Store.Day(Date) : Store.Today.AddMonths(-MonthsAgo).AddDays(-DaysAgo);
}

public sealed class Loan
{
    public int Id { get; set; }
    public string MemberNo { get; set; } = "";
    public string ProductCode { get; set; } = "";
    public decimal Amount { get; set; }
    public int PeriodMonths { get; set; }
    public string Status { get; set; } = "PendingGuarantors";
    public int? TopUpOf { get; set; }
    public List<Txn> Transactions { get; set; } = new();
    public List<Guarantee> Guarantors { get; set; } = new();
    public decimal Balance => Transactions.Sum(t => t.Debit - t.Credit);
}

public sealed class Guarantee
{
    public string MemberNo { get; set; } = "";
    public decimal Amount { get; set; }
    public string Status { get; set; } = "Pending";
}

public sealed class Application
{
    public Guid Id { get; set; }
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string IdNo { get; set; } = "";
    public string Phone { get; set; } = "";
    public string? Email { get; set; }
    public DateTime DateOfBirth { get; set; }
    public string? Gender { get; set; }
}

public sealed record Session(Sacco Sacco, Member Member);

public sealed record StkPush(Guid Sacco, string Purpose, string Phone, decimal Amount, string? MemberNo, Guid? ApplicationId, int? LoanId, int? AccountId)
{
    public string Status { get; } = "Pending";
}

internal sealed record OneTimeCode(Guid Sacco, string Phone, string Purpose, string Value, DateTimeOffset Expires)
{
    public int Tries { get; set; }
}
