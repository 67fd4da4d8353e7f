// Starts the app as the phone would and tells which page its window shows.
// The app talks to the API server at VALTEVIK_API_URL, else http://localhost:5080.
using Host;

var host = HostPlatform.Start();
Console.WriteLine($"{host.Window.Page?.GetType().Name} is showing.");
