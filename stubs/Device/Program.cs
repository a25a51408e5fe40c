// Stands in for the phone, on a console: starts the app, prints the page, then runs the commands read
// from standard input, one a line (a file can be piped in), printing the page after each.
using Device;

var phone = Phone.Start();
Console.WriteLine($"Commands: {Phone.Commands}");
Console.WriteLine(phone.Show());
while (Console.ReadLine() is { } line)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#')) continue;
    if (line == "quit") break;
    if (Console.IsInputRedirected) Console.WriteLine($"> {line}");
    try
    {
        if (await phone.Do(line) is { } note) Console.WriteLine(note);
    }
    catch (Exception e)
    {
        Console.WriteLine($"? {e.Message}");
    }
    if (phone.Android.Activity.IsFinishing) break;
    Console.WriteLine(phone.Show());
}
