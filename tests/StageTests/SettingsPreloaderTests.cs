/*
 * Tests for the save box and the preloader run against a real HTTP server on the loopback
 * interface and against the sandbox's scratch folders. LocalWeb serves a fixed in-memory file
 * table from a background thread and counts requests per path. That table holds a build map, a
 * version document and a zipped config with one entry whose path climbs out of its folder. The
 * tests call the static SaveBox and PreloadTKit members directly. Before a repeat call, they reset
 * a once-per-session flag or cached token in a private static field through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A small web server on 127.0.0.1 with the files the preloader asks for.</summary>
public sealed class LocalWeb : IDisposable
{
    readonly HttpListener http = new HttpListener();
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    /// <summary>
    /// Request counts are keyed by path without the leading slash, and the server thread increments
    /// them under a lock on this dictionary.
    /// </summary>
    public readonly Dictionary<string, int> Hits = new Dictionary<string, int>();
    public readonly string Address;

    /// <summary>
    /// Binding to port 0 lets the OS choose an unused port, and the listener is stopped at once so
    /// the number can go to HttpListener, or serve as an address where nothing listens.
    /// </summary>
    public static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }

    public LocalWeb(int dataVer)
    {
        Address = "127.0.0.1:" + FreePort();
        Files["index.html"] = Encoding.UTF8.GetBytes("<html>ok</html>");
        // Only the "live" 1.0 record carries this server's address in meta, so looking up version
        // 1.0 leads the preloader back here for version.json and config.zip.
        Files["builds_map.json"] = Encoding.UTF8.GetBytes($"[{{\"ver\":\"0.9\",\"os\":\"android\",\"status\":\"old\",\"meta\":\"\"}},{{\"ver\":\"1.0\",\"os\":\"android\",\"status\":\"live\",\"meta\":\"{Address}\"}}]");
        Files["version.json"] = Encoding.UTF8.GetBytes($"{{\"data_ver\":{dataVer}}}");
        var ms = new MemoryStream();
        // The stream is left open so it can still be read after the archive is disposed, and
        // disposing writes the zip's central directory, so ToArray must come after this block.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (name, text) in new[] { ("player_progress_template.json", "{\"player_name\":\"zipped\",\"locale\":1}"), ("_V/dbc_items.json", "[]"), ("../evil.txt", "escaped") })
                using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text);
        Files["config.zip"] = ms.ToArray();
        http.Prefixes.Add($"http://{Address}/");
        http.Start();
        // A background thread does not keep the test process alive after the last test.
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        while (http.IsListening)
        {
            HttpListenerContext c;
            // GetContext throws once Dispose closes the listener, which ends this loop and the
            // thread.
            try { c = http.GetContext(); } catch { return; }
            // A request for "/config.zip" becomes "config.zip", which matches the keys in Files.
            var name = c.Request.Url.AbsolutePath.TrimStart('/');
            lock (Hits) Hits[name] = Hits.GetValueOrDefault(name) + 1;
            // Names missing from Files get a 404 with an empty body.
            if (Files.TryGetValue(name, out var body)) c.Response.OutputStream.Write(body);
            else c.Response.StatusCode = 404;
            c.Response.Close();
        }
    }

    public void Dispose() => http.Close();
}

public class SettingsPreloaderTests : StageSandbox
{
    static void ResetStatic(Type t, string field, object v) => t.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, v);
    string P(string rel) => Path.Combine(Root, rel);

    [Fact]
    public void SaveBox_creates_from_template_saves_loads_back_and_gives_token()
    {
        SaveBox.Load("player_progress.json", true);
        Assert.True(File.Exists(P("run/player_progress.json")));
        Assert.NotEqual(0u, SaveBox.inst.token_mob);
        Assert.Contains(SaveBox.inst.locale, new[] { 0, 1 });
        Assert.Equal(SaveBox.inst.locale, G.localeNum);
        SaveBox.inst.player_name = "bob";
        SaveBox.inst.SaveIt();
        var token = SaveBox.inst.token_mob;
        SaveBox.Load("player_progress.json", true);
        Assert.Equal("bob", SaveBox.inst.player_name);
        Assert.Equal(token, SaveBox.GetToken());

        // Clearing the cached token makes the next GetToken draw again, this time with
        // dev_random_token set.
        ResetStatic(typeof(SaveBox), "playerToken", 0u);
        SaveBox.inst.dev_random_token = true;
        var random = SaveBox.GetToken();
        Assert.Equal(random, SaveBox.GetToken());            // drawn once per session
        Assert.NotEqual(token, random);
    }

    [Fact]
    public void SaveBox_without_template_logs_and_keeps_going()
    {
        File.Delete(P("config/player_progress_template.json"));
        // Standard error is captured in a StringWriter and restored in finally, so output from
        // later tests is not redirected.
        var err = Console.Error; var w = new StringWriter(); Console.SetError(w);
        try { SaveBox.Load("none.json", true); } finally { Console.SetError(err); }
        Assert.Contains("FATAL! Can't create player progress from template", w.ToString());
    }

    [Fact]
    public void OnceRun_makes_the_cache_folders()
    {
        Directory.Delete(P("run"), true);
        // The once-per-session guard is cleared so this test sees a first run even if an earlier
        // test already ran OnceRun.
        ResetStatic(typeof(PreloadTKit), "_onceRunDone", false);
        PreloadTKit.OnceRun();
        Assert.True(File.Exists(P("run/lift.log")));
        Directory.Delete(P("run"), true);
        PreloadTKit.OnceRun();                               // once per session
        Assert.False(Directory.Exists(P("run")));
    }

    [Fact]
    public void Preloader_downloads_newer_config_from_web_server()
    {
        using var web = new LocalWeb(dataVer: 3);
        Assert.True(PreloadTKit.WebServerPresent(web.Address));
        var rec = PreloadTKit.IsAppVersionInMap("1.0", PreloadTKit.GetBuildMappingFromWeb(web.Address));
        Assert.Equal(web.Address, rec.meta);
        Assert.Equal(3, PreloadTKit.GetServerConfigVersion(rec.meta));

        // The local version equals the server's data_ver of 3, so no request for config.zip is
        // made, which Hits confirms.
        PreloadTKit.ConfigUpdateRoutine(3, rec.meta);        // same version: nothing fetched
        Assert.False(web.Hits.ContainsKey("config.zip"));
        PreloadTKit.ConfigUpdateRoutine(2, rec.meta);
        Assert.Equal(1, web.Hits["config.zip"]);
        Assert.Contains("zipped", File.ReadAllText(P("config/player_progress_template.json")));
        Assert.Equal("[]", File.ReadAllText(P("config/_V/dbc_items.json")));
        Assert.False(File.Exists(P("config/dbc_lz.json")));   // the folder is replaced, not merged
        Assert.False(File.Exists(P("evil.txt")));             // entry outside config skipped
    }

    [Fact]
    public void Preloader_error_paths()
    {
        // A port freed a moment ago has no listener, so every call below meets a server that is
        // not there.
        var dead = "127.0.0.1:" + LocalWeb.FreePort();
        Assert.False(PreloadTKit.WebServerPresent(dead));
        Assert.Null(PreloadTKit.GetBuildMappingFromWeb(dead));
        Assert.Equal(0, PreloadTKit.GetServerConfigVersion(dead));
        Assert.False(PreloadTKit.NeedConfigsUpdate(0, dead));
        using var web = new LocalWeb(1);
        Assert.Null(PreloadTKit.IsAppVersionInMap("2.0", PreloadTKit.GetBuildMappingFromWeb(web.Address)));
        Assert.Contains("config.zip not found", Assert.Throws<Exception>(PreloadTKit.UnpackConfigZip).Message);
    }

    [Theory]
    [InlineData(true, "Lobby", 0.05f)]
    [InlineData(false, "Stage", 0.9f)]
    public void Preloader_picks_scene_by_tutor_complete(bool tutor, string scene, float before)
    {
        SaveBox.Load("player_progress.json", true);
        SaveBox.inst.tutor_complete = tutor;
        string loaded = null;
        SceneManager.SceneBuilder = n => loaded = n;
        new GameObject("preloader").AddComponent<Preloader>();
        // Simulated time advances at 60 frames per second up to the delay before the expected
        // scene load, and no load may have happened yet.
        for (float t = 0; t < before; t += 1 / 60f) EngineHost.RunFrame(1 / 60f);
        Assert.Null(loaded);
        // Twelve more frames, 0.2 seconds, must be enough for the load to happen.
        for (int i = 0; i < 12; i++) EngineHost.RunFrame(1 / 60f);
        Assert.Equal(scene, loaded);
        SaveBox.Load("player_progress.json", true);
        Assert.Equal(!tutor, SaveBox.inst.tutor_complete);   // only the tutorial run saves it as done
    }
}
