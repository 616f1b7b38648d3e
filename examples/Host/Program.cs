// The start: runs the app headless and drives it with the commands on standard input, printing the screen after each.
using Host;

var api = "http://127.0.0.1:7116";
for (var i = 0; i < args.Length - 1; i++)
    if (args[i] == "--api")
        api = args[i + 1];
// --signup: the build offers the free trial sign-up on the landing page (App.EnableNewOrganisationSignup).
LanvoLix.App.EnableNewOrganisationSignup = args.Contains("--signup");

var driver = Driver.Start(api);
string line;
while ((line = Console.In.ReadLine()) != null)
{
    var command = line.Trim();
    if (command.Length == 0 || command.StartsWith('#'))
        continue;
    Console.WriteLine($"> {command}");
    Console.WriteLine(await driver.Run(command));
    Console.WriteLine();
}
