/*
 * Shows and edits the signed-in member's profile: LoadProfileAsync fills the bound properties and
 * photo from the server, edits to the ID number, email, birth date, gender or photo switch on edit
 * mode, and SaveProfileAsync posts those values and then reloads. Each command's CanExecute
 * depends on IsBusy (and Save also on IsEditing), so every change to either flag is followed by
 * ChangeCanExecute calls. The picked photo lives in two fields: the raw bytes that feed
 * PhotoSource, and a Base64 copy that is sent only when a new photo was picked. Logout clears
 * stored credentials and branding, then navigates away.
 */
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;
using SaccoMobileApp.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Media;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Runtime.CompilerServices;

namespace SaccoMobileApp.ViewModels.Member
{
    public class MyProfileViewModel : BaseViewModel
    {
        private readonly ApiClient _apiClient;
        private readonly SecureStorageService _secureStorage;
        private readonly BrandService _brandService;

        /// <summary>
        /// Upper bound for date of birth entry: always today, recomputed on each read.
        /// </summary>
        public DateTime MaxDate => DateTime.Today;

        private string _memberName = "Member";
        private string _memberNo = "";
        private string _idNo = "";
        private string _email = "";
        private string _phoneNumber = "";
        private string _status = "";
        private DateTime? _joinDate = null;
        /// <summary>
        /// Starts at 18 years before today, the same fallback LoadProfileAsync uses when the server
        /// gives no birth date.
        /// </summary>
        private DateTime _dateOfBirth = DateTime.Today.AddYears(-18);
        private string _selectedGender;
        private ImageSource _photoSource;
        /// <summary>
        /// Base64 of a photo picked but not yet saved; null otherwise, so a save without a new
        /// photo sends no photo data.
        /// </summary>
        private string _newPhotoBase64;
        private bool _isEditing;

        /// <summary>
        /// Bytes behind the current PhotoSource when it comes from the server or the picker; null
        /// while the bundled default image is shown.
        /// </summary>
        private byte[] _currentPhotoBytes = null;
        private string _photoDebugMessage;

        public MyProfileViewModel(ApiClient apiClient, SecureStorageService secureStorage, BrandService brandService)
        {
            _apiClient = apiClient;
            _secureStorage = secureStorage;
            _brandService = brandService;

            // Every command is disabled while busy, which stops a second load, save, pick or
            // logout from starting during one in progress.
            LogoutCommand = new Command(async () => await DoLogoutAsync(), () => !IsBusy);
            // Turning edit mode off keeps any edited values; only a reload through
            // LoadProfileAsync puts the server's values back.
            ToggleEditCommand = new Command(() => IsEditing = !IsEditing, () => !IsBusy);
            PickPhotoCommand = new Command(async () => await PickPhotoAsync(), () => !IsBusy);
            SaveProfileCommand = new Command(async () => await SaveProfileAsync(), () => !IsBusy && IsEditing);

            Genders = new List<string> { "Male", "Female", "Other" };

            // Shows the bundled image until LoadProfileAsync replaces it.
            SetDefaultPhoto();
        }

        public ICommand LogoutCommand { get; }
        public ICommand ToggleEditCommand { get; }
        public ICommand PickPhotoCommand { get; }
        public ICommand SaveProfileCommand { get; }
        public List<string> Genders { get; }

        public string MemberName { get => _memberName; set => SetProperty(ref _memberName, value); }
        public string MemberNo { get => _memberNo; set => SetProperty(ref _memberNo, value); }
        public string IdNo
        {
            get => _idNo;
            set
            {
                if (SetProperty(ref _idNo, value))
                {
                    IsEditing = true; // Activate save when any field changes
                    ((Command)SaveProfileCommand).ChangeCanExecute(); // Refresh command CanExecute
                }
            }
        }
        /// <summary>
        /// Only the fields SaveProfileAsync sends (ID number, email, birth date, gender) switch on
        /// edit mode when changed; name, number, phone, status and join date do not.
        /// </summary>
        public string Email
        {
            get => _email;
            set
            {
                if (SetProperty(ref _email, value))
                {
                    IsEditing = true;
                    ((Command)SaveProfileCommand).ChangeCanExecute();
                }
            }
        }
        public string PhoneNumber { get => _phoneNumber; set => SetProperty(ref _phoneNumber, value); }
        public string Status { get => _status; set => SetProperty(ref _status, value); }
        public DateTime? JoinDate { get => _joinDate; set => SetProperty(ref _joinDate, value); }
        public DateTime DateOfBirth
        {
            get => _dateOfBirth;
            set
            {
                if (SetProperty(ref _dateOfBirth, value))
                {
                    IsEditing = true;
                    ((Command)SaveProfileCommand).ChangeCanExecute();
                }
            }
        }
        public string SelectedGender
        {
            get => _selectedGender;
            set
            {
                if (SetProperty(ref _selectedGender, value))
                {
                    IsEditing = true;
                    ((Command)SaveProfileCommand).ChangeCanExecute();
                }
            }
        }
        public ImageSource PhotoSource { get => _photoSource; set => SetProperty(ref _photoSource, value); }
        public string PhotoDebugMessage { get => _photoDebugMessage; set => SetProperty(ref _photoDebugMessage, value); }
        /// <summary>
        /// Raising CanExecuteChanged here is what lets the Save button enable or disable as edit
        /// mode flips.
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if (SetProperty(ref _isEditing, value))
                {
                    OnPropertyChanged(nameof(IsEditing));
                    // IsNotEditing has no backing field, so its change must be announced by hand
                    // whenever IsEditing changes.
                    OnPropertyChanged(nameof(IsNotEditing));
                    ((Command)PickPhotoCommand).ChangeCanExecute();
                    ((Command)SaveProfileCommand).ChangeCanExecute();
                }
            }
        }
        public bool IsNotEditing => !IsEditing;

        // Override SetBusy to refresh all commands
        public override void SetBusy(bool busy)
        {
            // Command does not re-evaluate CanExecute by itself, so each command is told to
            // re-query after the busy flag changes.
            base.SetBusy(busy);
            ((Command)ToggleEditCommand).ChangeCanExecute();
            ((Command)PickPhotoCommand).ChangeCanExecute();
            ((Command)SaveProfileCommand).ChangeCanExecute();
            ((Command)LogoutCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Clearing the bytes keeps them in step with the image, so nothing left from an earlier
        /// photo remains behind the default.
        /// </summary>
        private void SetDefaultPhoto()
        {
            PhotoDebugMessage = "Setting default photo 'profile.png'";
            PhotoSource = "profile.png";
            _currentPhotoBytes = null;
        }

        /// <summary>
        /// Returns at once if another operation is busy, without loading; SaveProfileAsync clears
        /// the busy flag before calling it for that reason.
        /// </summary>
        public async Task LoadProfileAsync()
        {
            if (IsBusy) return;
            SetBusy(true);
            ErrorMessage = string.Empty;
            SuccessMessage = string.Empty;
            PhotoDebugMessage = "Loading profile...";
            // Clears the previous image so an old photo is not left showing while the request
            // runs.
            PhotoSource = null;

            try
            {
                var response = await _apiClient.GetAsync("member-app/profile");

                if (!response.IsSuccessStatusCode)
                {
                    SetError($"Failed to load profile: {response.StatusCode}");
                    SetDefaultPhoto();
                    return;
                }
                var profile = await response.ReadJsonAsync<MemberProfileDto>();

                // A null body leaves every field as it was and sets no error; only the busy flag
                // is released.
                if (profile != null)
                {
                    MemberName = profile.MemberName;
                    MemberNo = profile.MemberNo;
                    IdNo = profile.IdNo;
                    Email = profile.Email;
                    PhoneNumber = profile.PhoneNumber;
                    Status = profile.Status;
                    JoinDate = profile.JoinDate;
                    // A missing birth date falls back to 18 years before today, e.g. 2006 when
                    // today falls in 2024.
                    DateOfBirth = profile.DateOfBirth ?? DateTime.Today.AddYears(-18);
                    // Matches the server's gender case-insensitively against the fixed list, so
                    // "female" selects "Female"; an unknown or missing value gives null and
                    // nothing is selected.
                    SelectedGender = Genders.FirstOrDefault(g => g.Equals(profile.Gender, StringComparison.OrdinalIgnoreCase));

                    if (!string.IsNullOrEmpty(profile.PhotoBase64))
                    {
                        try
                        {
                            // Line breaks and surrounding spaces are removed before decoding, as
                            // Convert.FromBase64String is strict about the characters it accepts.
                            string cleanBase64 = profile.PhotoBase64.Replace("\r", "").Replace("\n", "").Trim();
                            // Math.Min keeps Substring in range for short strings: a 12-character
                            // value is shown whole rather than throwing.
                            PhotoDebugMessage = $"API returned photo. Base64 starts with: {cleanBase64.Substring(0, Math.Min(30, cleanBase64.Length))}...";

                            // Invalid Base64 throws FormatException, which the inner catch turns
                            // into the default photo without failing the whole load.
                            _currentPhotoBytes = Convert.FromBase64String(cleanBase64);

                            // The factory reads the field each time the image asks for a stream,
                            // so every read gets a fresh MemoryStream over whatever bytes the
                            // field holds then.
                            PhotoSource = ImageSource.FromStream(() => new MemoryStream(_currentPhotoBytes));
                        }
                        catch (Exception ex)
                        {
                            PhotoDebugMessage = $"Error loading photo: {ex.Message}";
                            SetDefaultPhoto();
                        }
                    }
                    else
                    {
                        PhotoDebugMessage = "API returned NO photo. Setting default.";
                        SetDefaultPhoto();
                    }

                    // Any unsaved picked photo is dropped, because the view now shows the server's
                    // photo.
                    _newPhotoBase64 = null;
                    // The setters above switch edit mode on; a load leaves the page in view mode.
                    IsEditing = false;
                    ((Command)SaveProfileCommand).ChangeCanExecute();
                }
            }
            catch (Exception ex)
            {
                // Network or JSON failures land here; the fields keep whatever values they had and
                // the default photo is shown.
                PhotoDebugMessage = $"Critical load error: {ex.Message}";
                SetError($"An error occurred: {ex.Message}");
                SetDefaultPhoto();
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Takes the busy flag with no IsBusy check of its own; the command's CanExecute is what
        /// keeps it from overlapping other work.
        /// </summary>
        private async Task PickPhotoAsync()
        {
            SetBusy(true);
            try
            {
                var status = await CheckAndRequestPhotoPermissionAsync();
                if (status != PermissionStatus.Granted)
                {
                    SetError("Permission to access photos was denied.");
                    return;
                }

                // Returns null when the user cancels, in which case nothing changes.
                var photo = await MediaPicker.PickPhotoAsync();
                if (photo != null)
                {
                    using var stream = await photo.OpenReadAsync();
                    using var image = PlatformImage.FromStream(stream);
                    // Fits the image within 500 by 500 keeping its proportions, e.g. a 2000 by
                    // 1000 photo becomes 500 by 250, which keeps the upload small.
                    using var resizedImage = image.Downsize(500, 500, true);

                    using var resizedStream = new MemoryStream();
                    // JPEG at quality 0.7 further reduces the size of the Base64 string sent on
                    // save.
                    await resizedImage.SaveAsync(resizedStream, ImageFormat.Jpeg, 0.7f);

                    _currentPhotoBytes = resizedStream.ToArray();
                    // Both the display bytes and the upload string come from the same resized
                    // image, so what is shown is what gets saved.
                    _newPhotoBase64 = Convert.ToBase64String(_currentPhotoBytes);


                    PhotoSource = ImageSource.FromStream(() => new MemoryStream(_currentPhotoBytes));
                    PhotoDebugMessage = "New photo picked and loaded into view.";

                    // A new photo counts as an edit, enabling Save even if no text field changed.
                    IsEditing = true;
                    ((Command)SaveProfileCommand).ChangeCanExecute();
                }
            }
            catch (Exception ex)
            {
                SetError($"Error picking photo: {ex.Message}");
                PhotoDebugMessage = $"Error picking photo: {ex.Message}";
            }
            finally
            {
                SetBusy(false);
            }
        }

        private async Task<PermissionStatus> CheckAndRequestPhotoPermissionAsync()
        {
            // Android 13 and later ask for photo access; older Android versions and other
            // platforms take the storage read path below.
            if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13)
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Photos>();
                if (status == PermissionStatus.Granted) return status;
                status = await Permissions.RequestAsync<Permissions.Photos>();
                return status;
            }

            var storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (storageStatus == PermissionStatus.Granted) return storageStatus;

            // The explanation appears only when the platform reports it should, typically after an
            // earlier refusal, and before asking again.
            if (Permissions.ShouldShowRationale<Permissions.StorageRead>())
            {
                await Shell.Current.DisplayAlert("Permission Needed", "We need permission to read your photos to update your profile.", "OK");
            }

            storageStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            return storageStatus;
        }

        /// <summary>
        /// Sends only the editable fields; name, member number, phone and status are never posted.
        /// </summary>
        private async Task SaveProfileAsync()
        {
            SetBusy(true);
            SuccessMessage = string.Empty;
            ErrorMessage = string.Empty;

            try
            {
                // PhotoBase64 is null unless a photo was picked since the last load or save.
                var updateRequest = new UpdateProfileRequestDto
                {
                    IdNo = IdNo,
                    Email = Email,
                    DateOfBirth = DateOfBirth,
                    Gender = SelectedGender,
                    PhotoBase64 = _newPhotoBase64
                };

                var response = await _apiClient.PostAsync("member-app/profile/update", updateRequest);

                if (!response.IsSuccessStatusCode)
                {
                    // On failure the server's message is preferred; edit mode stays on so the user
                    // can correct and retry.
                    var errResult = await response.ReadJsonAsync<ApiResponse>();
                    SetError(errResult?.Message ?? "Failed to save profile.");
                    return;
                }

                var result = await response.ReadJsonAsync<ApiResponse>();
                SuccessMessage = result?.Message ?? "Profile saved!";
                // Edit mode is left before the reload, although the reload's own setters switch it
                // on and then back off again.
                IsEditing = false;
                _newPhotoBase64 = null;

                await Task.Delay(500);
                // Reloads the profile from the server so the view shows what was actually stored,
                // including the photo the server now holds. The busy flag is released first, since
                // LoadProfileAsync skips its load while it is set, and the reload clears the
                // messages, so the save's message is shown again after it.
                SetBusy(false);
                await LoadProfileAsync();
                // If the reload fails, its error message stays alongside this restored success
                // message.
                SuccessMessage = result?.Message ?? "Profile saved!";
            }
            catch (Exception ex)
            {
                SetError("An error occurred: " + ex.Message);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// The busy check means a logout requested during a load or save is ignored rather than
        /// queued.
        /// </summary>
        private async Task DoLogoutAsync()
        {
            if (IsBusy) return;
            SetBusy(true);

            try
            {
                // Stored credentials and branding are cleared before navigating, so the next page
                // starts without the previous member's data.
                _secureStorage.ClearAll();
                _brandService.ClearBrand();
                _currentPhotoBytes = null;
                PhotoSource = null;
                IsEditing = false;

                // The "//" prefix makes this an absolute Shell route, replacing the navigation
                // stack rather than pushing onto it.
                await Shell.Current.GoToAsync("//IdentifyMemberPage");
            }
            catch (Exception)
            {
                SetError("An error occurred during logout.");
            }
            finally
            {
                SetBusy(false);
            }
        }
    }
}
