namespace SaccoMobileApp.Services
{
    /// <summary>
    /// Keeps the chosen Sacco, the session token and the member's phone and number in the phone's
    /// secure store.
    /// </summary>
    public class SecureStorageService
    {
        private const string CompanyIdKey = "company_id";
        private const string TokenKey = "auth_token";
        private const string PhoneNumberKey = "phone_number";
        private const string MemberNoKey = "member_no";

        public Task<string?> GetCompanyIdAsync() => SecureStorage.Default.GetAsync(CompanyIdKey);
        public Task SaveCompanyIdAsync(string companyId) => SecureStorage.Default.SetAsync(CompanyIdKey, companyId);

        public Task<string?> GetTokenAsync() => SecureStorage.Default.GetAsync(TokenKey);
        public Task SaveTokenAsync(string token) => SecureStorage.Default.SetAsync(TokenKey, token);

        public Task<string?> GetPhoneNumberAsync() => SecureStorage.Default.GetAsync(PhoneNumberKey);
        public Task SavePhoneNumberAsync(string phoneNumber) => SecureStorage.Default.SetAsync(PhoneNumberKey, phoneNumber);

        public Task<string?> GetMemberNoAsync() => SecureStorage.Default.GetAsync(MemberNoKey);
        public Task SaveMemberNoAsync(string memberNo) => SecureStorage.Default.SetAsync(MemberNoKey, memberNo);

        /// <summary>
        /// The M-Pesa payer's number: no separate MSISDN is saved, so it is the stored phone number.
        /// </summary>
        public Task<string?> GetMemberMsisdnAsync() => GetPhoneNumberAsync();

        public void ClearAll() => SecureStorage.Default.RemoveAll();
    }
}
