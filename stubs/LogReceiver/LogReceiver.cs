// Stand-in for the game's log server: takes POST /api/FileUpload/upload with form field "file" and
// saves each file in a folder. Listens on 127.0.0.1 only; the game reaches it through http_proxy.
//   dotnet run --project stubs/LogReceiver -- --port 5080 --dir received
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

public static class LogReceiver
{
    public static WebApplication Build(string[] args)
    {
        WebApplication app = WebApplication.Create(args);
        string dir = app.Configuration["dir"] ?? "received";
        app.Urls.Add("http://127.0.0.1:" + (app.Configuration["port"] ?? "5080"));
        app.MapPost("/api/FileUpload/upload", async (IFormFile file) =>
        {
            string folder = Path.Combine(dir, DateTime.UtcNow.Ticks.ToString());
            string path = Path.Combine(folder, Path.GetFileName(file.FileName));
            Directory.CreateDirectory(folder);
            using (FileStream s = File.Create(path))
                await file.CopyToAsync(s);
            Console.WriteLine("saved " + path);
            return Results.Ok();
        }).DisableAntiforgery();
        return app;
    }

    static void Main(string[] args) => Build(args).Run();
}
