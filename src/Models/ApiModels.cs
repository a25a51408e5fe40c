/*
 * Plain data shapes for the Sacco server's JSON bodies, read back through ReadJsonAsync, which
 * matches property names without regard to case. ApiResponse carries a success flag and a message,
 * and ApiResponse<T> adds a payload. View models check the status code, and sometimes Success and
 * Data, and show Message as the member-facing text. Every request here that starts or completes a
 * sign-in, activation, PIN reset or registration step names the Sacco through a text CompanyId.
 * Answers such as SaccoChoiceDto supply that id, which is then stored as it is.
 */
namespace SaccoMobileApp.Models
{
    // The Sacco server's requests and answers, as ../shared/API.md lists them. Plain classes with no
    // MAUI types, so the stand-in server (stubs/SaccoApi) compiles this same file.

    public class ApiResponse
    {
        /// <summary>
        /// A missing field deserializes as false; IdentifyMemberViewModel needs true here as well
        /// as a success status code.
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Shown to the member as it is. On failure, a null message falls back to local text. On a
        /// successful loan application, a blank one does too.
        /// </summary>
        public string? Message { get; set; }
    }

    /// <summary>
    /// Failed calls read the same body as the non-generic base, because only Message is needed
    /// there.
    /// </summary>
    public class ApiResponse<T> : ApiResponse
    {
        /// <summary>
        /// Null when the server omits it; IdentifyMemberViewModel treats null, or an empty list, as
        /// no Sacco found.
        /// </summary>
        public T? Data { get; set; }
    }

    public enum PaymentType { Deposit, Savings, Repayment, RegistrationFee }

    public class CompanyProfileDto
    {
        /// <summary>
        /// A Guid here, while SaccoChoiceDto and the requests carry the id as text; a malformed id
        /// makes the whole body fail to parse, and ReadJsonAsync then returns null.
        /// </summary>
        public Guid CompanyId { get; set; }
        public string CompanyName { get; set; } = string.Empty;
        /// <summary>
        /// Base64 image text for Base64ImageConverter; null, blank or undecodable text shows no
        /// image.
        /// </summary>
        public string? LogoBase64 { get; set; }
    }

    /// <summary>
    /// One entry of the identify answer. A list of one goes straight to the Welcome page, and a
    /// longer list goes to the select page; either way, the chosen entry is passed to
    /// BrandService.LoadBrand.
    /// </summary>
    public class SaccoChoiceDto
    {
        /// <summary>
        /// Saved unchanged by SaveCompanyIdAsync. ApplyLoanViewModel later needs the stored text to
        /// parse as a GUID, or it asks the member to log in again.
        /// </summary>
        public string CompanyId { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string? LogoBase64 { get; set; }
    }

    public class MemberLoginRequest
    {
        public string PhoneNumber { get; set; } = string.Empty;
        public string Pin { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
    }

    public class OtpVerificationRequest
    {
        public string PhoneNumber { get; set; } = string.Empty;
        public string Otp { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
    }

    /// <summary>
    /// The token and the member number arrive together; SecureStorageService has a key for each.
    /// </summary>
    public class JwtResponse
    {
        public string Token { get; set; } = string.Empty;
        public string MemberNo { get; set; } = string.Empty;
    }

    public class MemberActivationRequest
    {
        public string MemberNo { get; set; } = string.Empty;
        public string IdNo { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
    }

    /// <summary>
    /// The second activation step repeats MemberNo and CompanyId from MemberActivationRequest and
    /// adds the OTP and the new PIN.
    /// </summary>
    public class CompleteActivationRequest
    {
        public string MemberNo { get; set; } = string.Empty;
        public string Otp { get; set; } = string.Empty;
        public string NewPin { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
    }

    /// <summary>
    /// PIN reset identifies the member by phone number, not by member number.
    /// </summary>
    public class PinResetInitiateRequest
    {
        public string PhoneNumber { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
    }

    public class PinResetCompleteRequest
    {
        public string PhoneNumber { get; set; } = string.Empty;
        public string Otp { get; set; } = string.Empty;
        public string NewPin { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
    }

    public class MemberRegistrationRequest
    {
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string IdNo { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string CompanyId { get; set; } = string.Empty;
        /// <summary>
        /// Not nullable, so an unset value is sent as DateTime.MinValue.
        /// </summary>
        public DateTime DateOfBirth { get; set; }
        public string? Gender { get; set; }
    }

    public class SelfRegistrationResponse
    {
        /// <summary>
        /// The same Guid type as StkPushRequestDto.ApplicationId.
        /// </summary>
        public Guid ApplicationId { get; set; }
    }

    public class StkPushRequestDto
    {
        public decimal Amount { get; set; }
        public string PhoneNumber { get; set; } = string.Empty;
        public string Purpose { get; set; } = string.Empty;
        /// <summary>
        /// All three references are nullable and of different types (an application Guid, a member
        /// number and an int loan application id), so a request can carry any of them.
        /// </summary>
        public Guid? ApplicationId { get; set; }
        public string? MemberNo { get; set; }
        public int? LoanApplicationId { get; set; }
    }

    public class StkPushInitResultDto
    {
        public string? CustomerMessage { get; set; }
    }

    public class LoanItemDto
    {
        public int LoanId { get; set; }
        public string LoanProduct { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        /// <summary>
        /// Amount is the loan as issued, and Balance is what is still owed.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal Balance { get; set; }
        public bool IsTopUpEligible { get; set; }
        public bool IsPendingGuarantors { get; set; }
    }

    /// <summary>
    /// The eligible-products endpoint is read as a bare list of these, not wrapped in ApiResponse.
    /// </summary>
    public class EligibleLoanDto
    {
        /// <summary>
        /// Sent with a loan application, and matched without regard to case when the list reloads.
        /// </summary>
        public string ProductCode { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        /// <summary>
        /// An inclusive ceiling for the amount: with 50,000, an amount of 50,000 passes and
        /// 50,000.01 is refused.
        /// </summary>
        public decimal GrossMaxEligible { get; set; }
        /// <summary>
        /// In months. It is the default period, and the allowed range is 1 to this value.
        /// </summary>
        public int MaxRepaymentPeriod { get; set; }
    }

    public class LoanStatementDto
    {
        /// <summary>
        /// All three sections are nullable, so any of them may be absent from the body.
        /// </summary>
        public LoanStatementSummaryDto? Summary { get; set; }
        public List<LoanStatementLineDto>? Transactions { get; set; }
        public List<LoanStatementGuarantorDto>? Guarantors { get; set; }
    }

    public class LoanStatementSummaryDto
    {
        public string LoanType { get; set; } = string.Empty;
        public string? LoanProductCode { get; set; }
        public decimal PrincipalAmount { get; set; }
        public string? Status { get; set; }
        public decimal CurrentBalance { get; set; }
    }

    public class LoanStatementLineDto
    {
        /// <summary>
        /// Named TranDate here but TransDate in StatementEntry; case-insensitive matching does not
        /// join differently spelled names.
        /// </summary>
        public DateTime TranDate { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Balance { get; set; }
    }

    public class LoanStatementGuarantorDto
    {
        public string GuarantorId { get; set; } = string.Empty;
        public string GuarantorName { get; set; } = string.Empty;
        /// <summary>
        /// Coloured by StatusColorConverter: approved or accepted is green, rejected or declined is
        /// red, and any other text is orange.
        /// </summary>
        public string ApprovalStatus { get; set; } = string.Empty;
        public decimal AmountGuaranteed { get; set; }
    }

    public class GuarantorEntryDto
    {
        public string GuarantorMemberNo { get; set; } = string.Empty;
        public decimal AmountGuaranteed { get; set; }
    }

    public class CheckGuarantorRequestDto
    {
        /// <summary>
        /// An int, like LoanApplicationResponseDto.LoanId.
        /// </summary>
        public int LoanApplicationId { get; set; }
        public string PhoneNumber { get; set; } = string.Empty;
    }

    public class CheckGuarantorResponseDto
    {
        public bool IsEligible { get; set; }
        public string? MemberName { get; set; }
        public string? MemberNo { get; set; }
        public decimal MaxGuarantorshipAmount { get; set; }
        public string? Message { get; set; }
    }

    public class AddGuarantorsRequestDto
    {
        /// <summary>
        /// Starts as an empty list, so it is not null unless a body sets it to null.
        /// </summary>
        public List<GuarantorEntryDto> Guarantors { get; set; } = new();
    }

    public class LoanApplicationResponseDto
    {
        public int LoanId { get; set; }
    }

    public class LoanTopUpRequestDto
    {
        public int OriginalLoanId { get; set; }
        /// <summary>
        /// The new total of the loan, not the amount added.
        /// </summary>
        public decimal NewTotalAmount { get; set; }
        public int RepaymentPeriodMonths { get; set; }
    }

    public class ContributionAccountDto
    {
        public int Id { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }

    public class StatementEntry
    {
        public DateTime TransDate { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Balance { get; set; }
    }

    public class MemberProfileDto
    {
        public string MemberName { get; set; } = string.Empty;
        public string MemberNo { get; set; } = string.Empty;
        public string IdNo { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string PhoneNumber { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        /// <summary>
        /// Both dates are nullable here, while UpdateProfileRequestDto.DateOfBirth is not.
        /// </summary>
        public DateTime? JoinDate { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string? Gender { get; set; }
        public string? PhotoBase64 { get; set; }
    }

    public class UpdateProfileRequestDto
    {
        public string IdNo { get; set; } = string.Empty;
        public string? Email { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string? Gender { get; set; }
        public string? PhotoBase64 { get; set; }
    }
}
