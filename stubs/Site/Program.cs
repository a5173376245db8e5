// Stand-in for the promotion's web site: serves www/ at http://127.0.0.1:PORT/ (and as another site at
// http://localhost:PORT/), prints each request and replaces
// {origin} in the files it serves with its own origin.
// Usage: dotnet run --project stubs/Site -- PORT
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

Site.Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
Thread.Sleep(Timeout.Infinite);

public static class Site
{
    public static string Start(int port)
    {
        string origin = "http://127.0.0.1:" + port;
        var listener = new HttpListener();
        listener.Prefixes.Add(origin + "/");
        listener.Prefixes.Add("http://localhost:" + port + "/");
        listener.Start();
        Console.WriteLine("Serving {0}/", origin);
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Console.WriteLine("{0} {1}", context.Request.HttpMethod, context.Request.RawUrl);
                string file = Path.Combine(AppContext.BaseDirectory, "www", context.Request.Url.AbsolutePath.TrimStart('/'));
                byte[] body = File.Exists(file) ? System.Text.Encoding.UTF8.GetBytes(File.ReadAllText(file).Replace("{origin}", origin)) : Array.Empty<byte>();
                context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                context.Response.ContentType = file.EndsWith(".json") ? "application/json" : "text/html";
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
        return origin;
    }
}
