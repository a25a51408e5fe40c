// Stands in for the phone's screen and keys, as text. Phone.Start() starts the app installed on it
// through stubs/Android; Show() gives the current page as numbered lines; Do(command) does what a
// person does (type, tap, pick, go, back, an SMS arriving...) and waits until the app is quiet.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Microsoft.Maui.Controls;

namespace Device;

public sealed class Phone
{
    public const string Commands =
        "type N TEXT | tap N | pick N I | date N yyyy-MM-dd | go ROUTE | back | sms TEXT | wait SECONDS | show | quit";

    private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(5);
    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!;
    private static readonly object Lock = new();
    private static Phone? _phone;

    private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new();
    private readonly List<Exception> _crashes = new();

    private Phone(ActivityThread android)
    {
        Android = android;
        Android.Looper.Crashed += e => { lock (_crashes) _crashes.Add(e); };
    }

    /// <summary>The Android running the app.</summary>
    public ActivityThread Android { get; }

    /// <summary>The page on the screen (read its BindingContext through Run).</summary>
    public Page? CurrentPage => Run(() => Screen);

    /// <summary>Starts the app (once per process) and returns the phone once the first page is quiet.</summary>
    public static Phone Start()
    {
        lock (Lock)
        {
            if (_phone != null) return _phone;
            // The app installed on this phone.
            var phone = new Phone(ActivityThread.Start(Assembly.Load("SaccoMobileApp")));
            phone.Android.Looper.WaitUntilQuietAsync(MaxWait).GetAwaiter().GetResult();
            return _phone = phone;
        }
    }

    /// <summary>Runs the function on the app's main thread.</summary>
    public T Run<T>(Func<T> function) => Android.Looper.Invoke(function);

    /// <summary>The page as text: a header line, then one numbered line for each visible element.</summary>
    public string Show() => Run(() =>
    {
        var text = new StringBuilder($"== {Screen?.Title}  {Shell.Current?.CurrentState?.Location}\n");
        var lines = Lines();
        for (var i = 0; i < lines.Count; i++)
            text.Append($"{i + 1,3}  {lines[i].Text}\n");
        return text.ToString();
    });

    /// <summary>The number of the first element whose line contains the text, ignoring case.</summary>
    public int Find(string text)
    {
        var index = Run(() => Lines().FindIndex(l => l.Text.Contains(text, StringComparison.OrdinalIgnoreCase)));
        return index >= 0 ? index + 1 : throw new InvalidOperationException($"Nothing on the page says \"{text}\":\n{Show()}");
    }

    /// <summary>Does one command (see Commands), waits until the app is quiet, and gives back a note, if any.</summary>
    public async Task<string?> Do(string command)
    {
        lock (_crashes) _crashes.Clear();
        var note = await Command(command).ConfigureAwait(false);
        lock (_crashes)
            if (_crashes.Count > 0) throw new InvalidOperationException($"The app crashed: {_crashes[0].Message}", _crashes[0]);
        return note;
    }

    private async Task<string?> Command(string command)
    {
        var parts = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var verb = parts.ElementAtOrDefault(0)?.ToLowerInvariant();
        var rest = parts.ElementAtOrDefault(1)?.Trim() ?? "";
        string? note = null;
        switch (verb)
        {
            case "type" or "pick" or "date" or "tap":
                var args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length == 0 || !int.TryParse(args[0], out var number)) throw new ArgumentException($"Usage: {verb} N ...");
                var value = args.ElementAtOrDefault(1) ?? "";
                note = Run(() => Act(verb, number, value));
                break;
            case "go":
                var navigation = Run(() => Shell.Current.GoToAsync(rest));
                await Android.Looper.WaitUntilQuietAsync(MaxWait).ConfigureAwait(false);
                if (navigation.IsFaulted) throw navigation.Exception!.InnerException!;
                break;
            case "back":
                Android.PressBack();
                if (Android.Activity.IsFinishing) note = "The app has closed.";
                break;
            case "sms":
                if (!Android.ReceiveSms(rest)) note = "The SMS arrived; the app was not waiting for one.";
                break;
            case "wait":
                await Task.Delay(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))).ConfigureAwait(false);
                break;
            case "show":
                break;
            default:
                throw new ArgumentException($"Commands: {Commands}");
        }
        await Android.Looper.WaitUntilQuietAsync(MaxWait).ConfigureAwait(false);
        return note;
    }

    private static Page? Screen
    {
        get
        {
            var window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
            return window?.Navigation.ModalStack.LastOrDefault() ?? (window?.Page is Shell shell ? shell.CurrentPage : window?.Page);
        }
    }

    private string? Act(string verb, int number, string value)
    {
        var lines = Lines();
        if (number < 1 || number > lines.Count) throw new ArgumentException($"There is no element {number} on the page.");
        var line = lines[number - 1];
        switch (verb, line.Element)
        {
            // Typing sets the whole text at once, so TextChanged fires once with the final value,
            // unlike a keyboard on a phone, which changes the text a character at a time; text
            // past MaxLength is cut off, as an Entry on a phone does.
            case ("type", InputView input) when input.IsEnabled && !input.IsReadOnly:
                input.Text = value.Length > input.MaxLength ? value[..input.MaxLength] : value;
                return null;
            case ("pick", Picker picker) when picker.IsEnabled:
                if (!int.TryParse(value, out var index) || index < 0 || index >= picker.Items.Count)
                    throw new ArgumentException($"Picker {number} has options 0 to {picker.Items.Count - 1}.");
                // Picking sets SelectedIndex directly, without the option list a Picker opens on a
                // phone.
                picker.SelectedIndex = index;
                return null;
            case ("date", DatePicker datePicker) when datePicker.IsEnabled:
                // The date is set directly, without the date dialog a DatePicker opens on a phone.
                datePicker.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return null;
            case ("tap", View { Parent: ItemsView list } itemView) when line.Item != null:
                var tappable = Tappable(itemView);
                if (list is SelectableItemsView { SelectionMode: SelectionMode.Single } single) single.SelectedItem = line.Item;
                else if (list is SelectableItemsView { SelectionMode: SelectionMode.Multiple } multiple) multiple.SelectedItems.Add(line.Item);
                else if (tappable == null) return $"Item {number} does not react to a tap.";
                if (tappable != null) Tap(tappable);
                return null;
            case ("tap", Button button):
                if (!button.IsEnabled) return $"Button {number} is disabled.";
                ((IButton)button).Clicked();
                return null;
            case ("tap", Switch toggle) when toggle.IsEnabled:
                toggle.IsToggled = !toggle.IsToggled;
                return null;
            case ("tap", CheckBox box) when box.IsEnabled:
                box.IsChecked = !box.IsChecked;
                return null;
            case ("tap", ToolbarItem item):
                ((IMenuItemController)item).Activate();
                return null;
            case ("tap", View view) when HasTap(view):
                Tap(view);
                return null;
            default:
                throw new ArgumentException($"Element {number} ({line.Text}) can't take \"{verb}\".");
        }
    }

    private sealed record Line(string Text, Element Element, object? Item = null);

    private List<Line> Lines()
    {
        var lines = new List<Line>();
        if (Screen is not { } page) return lines;
        Walk(page, lines, labels: true);
        // Toolbar items come after the page's content here, though a phone shows them in the bar
        // above the page.
        lines.AddRange(page.ToolbarItems.Select(t => new Line($"toolbar \"{t.Text}\"{(t.IsEnabled ? "" : " (disabled)")}", t)));
        return lines;
    }

    private void Walk(Element element, List<Line> lines, bool labels)
    {
        // Only IsVisible hides an element here; elements scrolled off the screen, clipped or fully
        // transparent are still listed, unlike what a phone's screen shows.
        if (element is VisualElement { IsVisible: false }) return;
        switch (element)
        {
            case Label label:
                if (labels) lines.Add(new Line(Text(label) is { Length: > 0 } text ? text : "(blank)", label));
                return;
            case InputView input:
                var shown = input is Entry { IsPassword: true } ? new string('•', input.Text?.Length ?? 0) : input.Text;
                var name = string.IsNullOrEmpty(input.Placeholder) ? "" : $" \"{input.Placeholder}\"";
                lines.Add(new Line($"entry{name}: {shown}{Disabled(input)}", input));
                return;
            case Button button:
                lines.Add(new Line($"button \"{button.Text}\"{Disabled(button)}", button));
                return;
            case Picker picker:
                var options = string.Join(", ", picker.Items.Select((o, i) => $"{i} {o}"));
                var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                lines.Add(new Line($"picker \"{picker.Title}\": {selected}  [{options}]{Disabled(picker)}", picker));
                return;
            case DatePicker datePicker:
                lines.Add(new Line($"date {datePicker.Date:yyyy-MM-dd}{Disabled(datePicker)}", datePicker));
                return;
            case Switch toggle:
                lines.Add(new Line($"switch {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle)}", toggle));
                return;
            case CheckBox box:
                lines.Add(new Line($"check box {(box.IsChecked ? "[x]" : "[ ]")}{Disabled(box)}", box));
                return;
            case ItemsView list:
                var items = ItemViews(list);
                foreach (var (item, view) in items)
                    lines.Add(new Line($"item: {string.Join(" | ", Texts(view))}", view, item));
                if (items.Count == 0 && list.EmptyView is string empty) lines.Add(new Line(empty, list));
                if (items.Count == 0 && list.EmptyView is View emptyView) Walk(emptyView, lines, labels);
                return;
            case View view when HasTap(view):
                var texts = Texts(view);
                lines.Add(new Line(texts.Count > 0 ? $"tappable: {string.Join(" ", texts)}" : "tappable", view));
                labels = false;
                break;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Walk(child, lines, labels);
    }

    // What the items of a list show: its template's content for each item, inside the list, as a
    // renderer makes it (so bindings to the page's view model through RelativeSource work).
    private List<(object Item, View View)> ItemViews(ItemsView list)
    {
        var views = _itemViews.GetOrCreateValue(list);
        var items = list.ItemsSource?.OfType<object>().ToList() ?? [];
        foreach (var gone in views.Keys.Except(items).ToList())
        {
            list.RemoveLogicalChild(views[gone]);
            views.Remove(gone);
        }
        // Every item gets a view here, while a CollectionView on a phone creates views only for
        // the items scrolled into sight.
        return items.Select(item => (item, views.TryGetValue(item, out var view) ? view : views[item] = Realize(list, item))).ToList();
    }

    private static View Realize(ItemsView list, object item)
    {
        var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
        var view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
        view.BindingContext = item;
        list.AddLogicalChild(view);
        return view;
    }

    private static List<string> Texts(Element element)
    {
        var texts = new List<string>();
        if (element is VisualElement { IsVisible: false }) return texts;
        if (element is Label label && Text(label) is { Length: > 0 } text) texts.Add(text);
        if (element is Button button) texts.Add($"[{button.Text}]");
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            texts.AddRange(Texts(child));
        return texts;
    }

    private static string? Text(Label label) =>
        (label.FormattedText is { } formatted ? string.Concat(formatted.Spans.Select(s => s.Text)) : label.Text)?.Trim();

    private static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

    private static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    // The element itself or the first element inside it that a tap reaches.
    private static View? Tappable(Element element) =>
        element is View view && HasTap(view) ? view
            : ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().Select(Tappable).FirstOrDefault(v => v != null);

    private static void Tap(View view)
    {
        foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            SendTapped.Invoke(recognizer, [view, null]);
    }
}
