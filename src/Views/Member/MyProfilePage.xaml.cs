using SaccoMobileApp.ViewModels.Member;
using System;

namespace SaccoMobileApp.Views.Member;

public partial class MyProfilePage : ContentPage
{
    private readonly MyProfileViewModel _vm;
    private ToolbarItem _editButton;
    private ToolbarItem _saveButton;

    public MyProfilePage(MyProfileViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = _vm;

        // Create the "Edit" button (appears when NOT editing)
        _editButton = new ToolbarItem
        {
            Text = "Edit",
        };

        // Create the "Save" button (appears when IS editing)
        _saveButton = new ToolbarItem
        {
            Text = "Save",
        };

        // Bind the Edit button to the toggle command
        _editButton.SetBinding(MenuItem.CommandProperty, new Binding("ToggleEditCommand"));
        // Bind the Save button to the save command
        _saveButton.SetBinding(MenuItem.CommandProperty, new Binding("SaveProfileCommand"));

        // This switches the toolbar buttons whenever the editing state changes
        _vm.PropertyChanged += VmOnPropertyChanged;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Removing before adding keeps exactly one handler attached. The constructor already
        // subscribes, and OnDisappearing unsubscribes, so each return to the page re-subscribes
        // without doubling the toolbar updates.
        _vm.PropertyChanged -= VmOnPropertyChanged;
        _vm.PropertyChanged += VmOnPropertyChanged;
        try
        {
            await _vm.LoadProfileAsync();
            // Called directly after loading because no IsEditing change may fire during the load.
            // Without it the toolbar would stay empty, since nothing else adds a button.
            UpdateToolbarItems(); // Ensure correct buttons show on load
        }
        catch (Exception ex)
        {
            // async void cannot pass exceptions to the caller, so any failure while loading is
            // shown on the page instead.
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Detaching here stops a hidden page from rebuilding its toolbar while the view model
        // keeps raising changes.
        _vm.PropertyChanged -= VmOnPropertyChanged;
    }

    // This is called whenever the ViewModel changes ANY property
    private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // We check if the "IsEditing" property specifically changed
        if (e.PropertyName == nameof(MyProfileViewModel.IsEditing) ||
            e.PropertyName == nameof(MyProfileViewModel.IsNotEditing))
        {
            // Run this logic on the main UI thread
            MainThread.BeginInvokeOnMainThread(UpdateToolbarItems);
        }
    }

    private void UpdateToolbarItems()
    {
        // Clearing first ensures the toolbar shows only one of Edit or Save. Adding without
        // clearing would stack both buttons.
        ToolbarItems.Clear();

        if (_vm.IsEditing)
        {
            // If editing, user MUST see "Save"
            ToolbarItems.Add(_saveButton);
        }
        else
        {
            // If viewing, user MUST see "Edit"
            ToolbarItems.Add(_editButton);
        }
    }
}
