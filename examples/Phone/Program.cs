// The host's part: starts the app on the stand-in phone and hands it the commands typed on stdin.
// Usage: dotnet run --project examples/Phone -- [app config URL]
if (args.Length > 0)
{
    Symbols.Helpers.HttpHelper.AppConfigUrl = args[0];
}
Stubs.Phone.Run(typeof(Symbols.App).Assembly, System.Console.In);
