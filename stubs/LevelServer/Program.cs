// A stand-in of the game's level and stats server, for local runs and tests. It serves daily levels
// from a folder and prints the stats each request carries; it listens on 127.0.0.1 only.
//
//   dotnet run --project stubs/LevelServer -- PORT [FOLDER]
//
//   GET /cbscp0x/<type>/<name>?<stats>  prints the stats; answers the Base64 (of the UTF-8 bytes) of
//                                       level file number <name> modulo the count of
//                                       FOLDER/<type>/*.txt, sorted by name; 404 when there is none
//                                       or <name> is not a number.
//   GET /home2?<stats>                  prints the stats; answers the text of FOLDER/backend.json.
//   anything else                       404.
//
// FOLDER defaults to the levels folder shipped beside this project (copied next to the program).
// Files are read on every request, so a test may change the folder while the server runs.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Text;
using System.Threading;

/// <summary>
/// The server, usable in-process: Start returns a started listener that is served on a background
/// thread until the listener is stopped (Stop or Close).
/// </summary>
public static class LevelServer
{
    /// <summary>The levels folder copied beside the running program (or beside a program that references this project).</summary>
    public static string DefaultFolder
    {
        get { return Path.Combine(AppContext.BaseDirectory, "levels"); }
    }

    /// <summary>
    /// Starts serving folder on http://127.0.0.1:port/. The stats lines go to log (Console.Out
    /// when null). Throws HttpListenerException when the port cannot be taken.
    /// </summary>
    public static HttpListener Start(int port, string folder, TextWriter log = null)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? DefaultFolder : folder);
        TextWriter output = log ?? Console.Out;

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture) + "/");
        listener.Start();

        Thread thread = new Thread(() => Serve(listener, root, output));
        thread.IsBackground = true;
        thread.Name = "LevelServer " + port.ToString(CultureInfo.InvariantCulture);
        thread.Start();
        return listener;
    }

    static void Serve(HttpListener listener, string root, TextWriter log)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                // Stop or Close makes GetContext throw; that ends the loop.
                if (!listener.IsListening)
                    return;
                continue;
            }

            ThreadPool.QueueUserWorkItem(_ => Handle(context, root, log));
        }
    }

    static void Handle(HttpListenerContext context, string root, TextWriter log)
    {
        try
        {
            int status = 404;
            string body = string.Empty;
            string contentType = "text/plain; charset=utf-8";

            HttpListenerRequest request = context.Request;
            string query = request.Url.Query.StartsWith("?") ? request.Url.Query.Substring(1) : request.Url.Query;
            string[] parts = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            if (request.HttpMethod == "GET")
            {
                if (parts.Length == 3 && parts[0] == "cbscp0x")
                {
                    string type = Uri.UnescapeDataString(parts[1]);
                    string name = Uri.UnescapeDataString(parts[2]);
                    Log(log, "[stats] " + type + "/" + name + " " + query);

                    string level = FindLevel(root, type, name);
                    if (level != null)
                    {
                        status = 200;
                        body = Convert.ToBase64String(Encoding.UTF8.GetBytes(File.ReadAllText(level, Encoding.UTF8)));
                    }
                }
                else if (parts.Length == 1 && parts[0] == "home2")
                {
                    Log(log, "[stats] home2 " + query);

                    string backend = Path.Combine(root, "backend.json");
                    if (File.Exists(backend))
                    {
                        status = 200;
                        body = File.ReadAllText(backend, Encoding.UTF8);
                        contentType = "application/json; charset=utf-8";
                    }
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
        catch (Exception e)
        {
            // A response the listener already closed (such as its own 411) or a client that went
            // away is not worth a line.
            if (!(e is ObjectDisposedException || e is HttpListenerException || e is IOException))
                Log(log, "[error] " + e.Message);
            try { context.Response.Abort(); } catch (Exception) { }
        }
    }

    /// <summary>
    /// The level file for a request, or null: the type must be a plain folder name under root
    /// holding .txt files, and the name a whole number (leading zeros allowed).
    /// </summary>
    static string FindLevel(string root, string type, string name)
    {
        if (type.Length == 0 || type == "." || type == ".." || type.IndexOfAny(new[] { '/', '\\' }) >= 0 ||
            type.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return null;

        BigInteger number;
        if (name.Length == 0 || !BigInteger.TryParse(name, NumberStyles.None, CultureInfo.InvariantCulture, out number))
            return null;

        string dir = Path.Combine(root, type);
        if (!Directory.Exists(dir))
            return null;

        List<string> files = Directory.GetFiles(dir, "*.txt")
            .Where(f => string.Equals(Path.GetExtension(f), ".txt", StringComparison.Ordinal))
            .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
            .ToList();
        if (files.Count == 0)
            return null;

        return files[(int)(number % files.Count)];
    }

    static void Log(TextWriter log, string line)
    {
        lock (log)
        {
            log.WriteLine(line);
            log.Flush();
        }
    }
}

static class LevelServerMain
{
    static int Main(string[] args)
    {
        int port = 8080;
        if (args.Length > 0 && (!int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535))
        {
            Console.Error.WriteLine("usage: LevelServer PORT [FOLDER]");
            return 2;
        }

        string folder = Path.GetFullPath(args.Length > 1 ? args[1] : LevelServer.DefaultFolder);
        if (!Directory.Exists(folder))
        {
            Console.Error.WriteLine("no such folder: " + folder);
            return 2;
        }

        HttpListener listener;
        try
        {
            listener = LevelServer.Start(port, folder);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + e.Message);
            return 1;
        }

        Console.WriteLine("Level server on http://127.0.0.1:" + port + "/ serving " + folder);

        // Waits until Ctrl+C; standard input is not read, so the server also runs detached.
        ManualResetEvent stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        stop.WaitOne();

        listener.Close();
        return 0;
    }
}
