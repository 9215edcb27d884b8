// Stand-in for the licence service: an HTTP server on 127.0.0.1 that answers every call (POST
// /service/product/action with a registration as JSON) with a refusal, 403 and its reason as text. It never makes a
// key; the add-in's setting LicenseService points at it.
using System.Net;
using System.Text;
using System.Text.Json;

namespace LicenseStandIn;

public class Settings
{
    public int Port { get; set; } = 14340;
}

public static class Program
{
    /// <summary>
    /// LicenseStandIn [settings.json]: the settings beside the program unless another file is named.
    /// </summary>
    public static int Main(string[] args)
    {
        var settingsFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
        var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsFile));
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + settings.Port + "/");
        listener.Start();
        Console.WriteLine("Licence service stand-in listening on 127.0.0.1:" + settings.Port + ", refusing every call");
        while (true)
        {
            var context = listener.GetContext();
            var refusal = Encoding.UTF8.GetBytes(Refusal(context.Request));
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + ": refused");
            context.Response.StatusCode = 403;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(refusal);
            context.Response.Close();
        }
    }

    /// <summary>
    /// The refusal names the call and the customer that the registration names, when it is JSON.
    /// </summary>
    private static string Refusal(HttpListenerRequest request)
    {
        var call = request.Url.AbsolutePath.Trim('/');
        var customer = "";
        try
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            using var registration = JsonDocument.Parse(reader.ReadToEnd());
            if (registration.RootElement.TryGetProperty("CustomerNumber", out var number))
            {
                customer = " for customer " + number;
            }
        }
        catch (JsonException)
        {
        }
        return "The licence service refuses " + call + customer + ": this stand-in gives no licence.";
    }
}
