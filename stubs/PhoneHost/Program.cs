// Stands in for the phone's launcher and its user: starts the REST server stand-in in-process,
// launches the app on the phone host, prints the screen and reads touch commands from standard
// input, one a line (end of input quits).
using PhoneHost;

var port = Environment.GetEnvironmentVariable("BACKEND_PORT") ?? "5080";
var url = "http://127.0.0.1:" + port + "/";
var seed = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"));
var backend = await Backend.BackendServer.StartAsync(url, seed);

var phone = Phone.Start(url);
Console.WriteLine(phone.Screen);
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length == 0)
        continue;
    if (Console.IsInputRedirected)
        Console.WriteLine("> " + line);
    Console.WriteLine(phone.Run(line));
}
phone.Stop();
await backend.StopAsync();
