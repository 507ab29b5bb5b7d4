using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine's statics and the current folder are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One launcher run: its own data folder, game folder and current folder, a static HTTP server on 127.0.0.1
// over files the test makes, and the console player's scene and loop.
public sealed class Launcher : IDisposable
{
    public readonly string root = Path.Combine(Path.GetTempPath(), "patchtest-" + Guid.NewGuid().ToString("N"));
    public readonly string game, web, bin;
    public readonly string url;
    public Player player;
    readonly HttpListener server = new HttpListener();
    readonly string path = Environment.GetEnvironmentVariable("PATH"), folder = Directory.GetCurrentDirectory();

    public Launcher()
    {
        game = Dir("game");
        web = Dir("web");
        bin = Dir("bin");
        Directory.SetCurrentDirectory(Dir("app"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir("config"));
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        server.Prefixes.Add(url);
        server.Start();
        new Thread(Serve) { IsBackground = true }.Start();
        EngineLoop.Reset();
        PlayerPrefs.SetString("pathDefault", "no");
        PlayerPrefs.SetString("originalPath", game);
        Put("update.xml", Update());
    }

    string Dir(string name) => Directory.CreateDirectory(Path.Combine(root, name)).FullName;

    void Serve()
    {
        while (server.IsListening)
        {
            HttpListenerContext c;
            try { c = server.GetContext(); } catch { return; }
            string file = Path.Combine(web, c.Request.Url.AbsolutePath.TrimStart('/'));
            if (File.Exists(file))
            {
                byte[] data = File.ReadAllBytes(file);
                c.Response.ContentLength64 = data.Length;
                c.Response.OutputStream.Write(data, 0, data.Length);
            }
            else c.Response.StatusCode = 404;
            c.Response.Close();
        }
    }

    // Puts a file on the server; returns its URL.
    public string Put(string name, string content) => Put(name, Encoding.UTF8.GetBytes(content));

    public string Put(string name, byte[] content)
    {
        string file = Path.Combine(web, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, content);
        return url + name;
    }

    public static string Md5(string content) => Md5(Encoding.UTF8.GetBytes(content));
    public static string Md5(byte[] data) => string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("x2")));

    // The update list: launcher version, allowed manifest hosts and what else a test adds.
    public static string Update(string version = "1.0.0", string more = "") =>
        "<update><launcher id=\"dslinux\" name=\"Island Rum\" md5=\"0\" version=\"" + version + "\"></launcher>" +
        "<manifests enabled=\"1\"><manifest url=\"127.0.0.1\"></manifest></manifests>" + more + "</update>";

    // A <file> element (or another tag) served from the test's server with its right MD5 and size.
    public string FileXml(string name, string content, string tag = "file", string attributes = "")
    {
        string served = Put("files/" + Guid.NewGuid().ToString("N"), content);
        return "<" + tag + " name=\"" + name + "\" size=\"" + Encoding.UTF8.GetByteCount(content) + "\" md5=\"" + Md5(content) + "\"" + attributes + "><url>" + served + "</url></" + tag + ">";
    }

    public static string Manifest(string body, string label = "Test Server") =>
        "<?xml version=\"1.0\"?><manifest><label>" + label + "</label>" + body + "</manifest>";

    // Starts the player on the manifest at manifest.xml (optionally with a macOS text) and runs it to the status.
    public Player Start(string status = "Ready To Play", string macOS = null)
    {
        PlayerPrefs.Save();
        player = new Player(url + "update.xml", url + "manifest.xml", macOS);
        Until(status);
        return player;
    }

    public string Status => player.Text("asset_MainStatus");

    // Runs frames until the status shows, or the condition holds, within a bound.
    public void Until(string status) => Until(() => Status == status, "status " + status);

    // After a rescan: the status first moves away from what it shows, then comes back to it.
    public void Again(string status)
    {
        Until(() => Status != status, "a change");
        Until(status);
    }

    public void Until(Func<bool> done, string what)
    {
        Stopwatch watch = Stopwatch.StartNew();
        do
        {
            if (watch.Elapsed.TotalSeconds > 30) throw new TimeoutException("waiting for " + what + "; last status: " + Status + "\n" + string.Join("\n", player.output.Skip(Math.Max(0, player.output.Count - 40))));
            player.Frame(1 / 60.0);
            Thread.Sleep(2);
        }
        while (!done());
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) { player.Frame(1 / 60.0); Thread.Sleep(2); }
    }

    public string Do(string command) => player.Command(command);

    // A program that records its arguments, one call a line, in NAME.log beside it.
    public string Recorder(string name, string folder = null)
    {
        string file = Path.Combine(folder ?? bin, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "#!/bin/sh\necho \"$*\" >> \"" + file + ".log\"\n");
        Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
        return file + ".log";
    }

    public string Recorded(string log)
    {
        Until(() => File.Exists(log), log);
        Thread.Sleep(100);
        return File.ReadAllText(log);
    }

    // A zip whose one entry is an executable script, as a launcher release or a client is.
    public static byte[] Zip(string name, string script)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            ZipArchiveEntry e = zip.CreateEntry(name);
            e.GetType().GetProperty("ExternalAttributes").SetValue(e, unchecked((int)(0x81EDu << 16)));
            using (StreamWriter w = new StreamWriter(e.Open())) w.Write(script);
        }
        byte[] z = ms.ToArray();
        for (int i = 0; i + 5 < z.Length; i++)
        {
            if (z[i] == 'P' && z[i + 1] == 'K' && z[i + 2] == 1 && z[i + 3] == 2) z[i + 5] = 3; // made on Unix: unzip keeps the mode
        }
        return z;
    }

    public string Game(string name) => File.ReadAllText(Path.Combine(game, name));

    public void Dispose()
    {
        server.Close();
        Directory.SetCurrentDirectory(folder);
        Environment.SetEnvironmentVariable("PATH", path);
        try { Directory.Delete(root, true); } catch { }
    }
}
