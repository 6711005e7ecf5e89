/*
 * Startup file and network helpers used by the preloader. OnceRun prepares cache folders, loads
 * the save data and empties lift.log. The network helpers build a new XNetClient per call. Its
 * GetString invokes the callback before returning, so locals assigned inside the lambdas are set
 * by the time they are returned, and they keep their defaults (null, 0, false) on failure. A
 * config update compares the local version with data_ver from version.json, then downloads
 * config.zip and unpacks it into the config folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using SimpleJSON;

public static class PreloadTKit {
    private static bool _onceRunDone = false;

    public static void OnceRun() {
        if (_onceRunDone) {
            return;
        }
        // The flag is set before the work, so any later call returns at once, even if this run
        // throws partway through.
        _onceRunDone = true;

        if (!Directory.Exists(FilesTool.BuildPath2AppCache("run"))) {
            CreateDir("run");
        }
        if (!Directory.Exists(FilesTool.BuildPath2AppCache("config"))) {
            CreateDir("config");
        }

        SaveBox.Load("player_progress.json");

        // Creates lift.log, or truncates it to empty if it already exists.
        File.WriteAllText(FilesTool.BuildPath2Runtime("lift.log"), "");
    }

    private static void CopyFileFromAPK(string fname) {
    }

    static void DeleteDir(string nameDir) {
        string subDir = FilesTool.BuildPath2AppCache(nameDir);
        if (Directory.Exists(subDir)) {
            Directory.Delete(subDir, true);
        }
    }

    static void CreateDir(string nameDir) {
        string subDir = FilesTool.BuildPath2AppCache(nameDir);
        if (!Directory.Exists(subDir)) {
            Directory.CreateDirectory(subDir);
            Debug.Log("CachePrepare.CreateDir> dir created: " + subDir);
        }
    }

    /// <summary>
    /// Creates the parent folder of a slash-separated relative path under the app cache. For
    /// example, "config/a/b.json" creates "config/a", while a name without a slash needs nothing.
    /// </summary>
    static void DirTest(string fname) {
        if (fname.Contains("/")) {
            int lastDir = fname.LastIndexOf("/");
            string dirTest = FilesTool.BuildPath2AppCache(fname.Substring(0, lastDir));
            if (!Directory.Exists(dirTest)) {
                Directory.CreateDirectory(dirTest);
            }
        }
    }

    /// <summary>
    /// Throws if config.zip is absent. Otherwise it deletes and recreates the config folder, so
    /// files from an older config do not survive.
    /// </summary>
    public static void UnpackConfigZip() {
        if (!FilesTool.FileExistRT("config.zip")) {
            throw new Exception("FATAL! CachePrepare> run/config.zip not found");
        }

        DeleteDir("config");
        CreateDir("config");

        using (ZipArchive archive = new ZipArchive(File.Open(FilesTool.BuildPath2Runtime("config.zip"), FileMode.Open))) {
            foreach (ZipArchiveEntry zipEntry in archive.Entries) {
                // Entries with an empty Name are folder entries; folders are created through
                // DirTest when their files are written.
                if (zipEntry.Name == "") {
                    continue;
                }

                string outPath = FilesTool.BuildPath2Config(zipEntry.FullName);
                // Entries that resolve outside the config folder, such as "../x.json", are
                // skipped.
                if (!IsPathInsideDir(FilesTool.BuildPath2Config(""), outPath)) {
                    Debug.LogWarning("UnpackConfigZip> Skipped entry outside config folder: " + zipEntry.FullName);
                    continue;
                }

                DirTest("config/" + zipEntry.FullName);

                // FileMode.Create overwrites any existing file at outPath.
                using (FileStream fileStrm = new FileStream(outPath, FileMode.Create))
                using (Stream entryStrm = zipEntry.Open()) {
                    entryStrm.CopyTo(fileStrm);
                }
            }
            Debug.Log("UnpackConfigZip> Done");
        }
    }

    private static bool IsPathInsideDir(string baseDir, string path) {
        // The trailing separator stops a sibling such as "config2" from passing the prefix test
        // for "config". The comparison is ordinal and case-sensitive.
        string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
    }

    public static void DownloadConfigZip(string address, string savedFileName) {
        XNetClient client = new XNetClient(address);
        client.DownloadFile("config.zip", savedFileName);
    }

    [Serializable]
    private class buidls_map_wrap {
        public List<BMappingRec> _array;
    }

    public static List<BMappingRec> GetBuildMappingFromWeb(string address) {
        XNetClient client = new XNetClient(address);
        List<BMappingRec> bmap = null;

        client.GetString("builds_map.json", 
                            sdata => {
                                // JsonUtility cannot parse a top-level array, so the raw array is
                                // wrapped as {"_array": ...} and read through the wrapper class.
                                bmap = JsonUtility.FromJson<buidls_map_wrap>("{\"_array\":" + sdata + "}")._array;
                            });
        return bmap;
    }

    /// <summary>
    /// Returns the first record whose ver matches exactly, or null if none does. A null list throws
    /// in foreach.
    /// </summary>
    public static BMappingRec IsAppVersionInMap(string appVersion, List<BMappingRec> bmap) {
        foreach (BMappingRec rec in bmap) {
            if (rec.ver == appVersion) {
                return rec;
            }
        }
        
        return null;
    }

    public static int GetServerConfigVersion(string url_port) {
        XNetClient client = new XNetClient(url_port);
        int svConfigVersion = 0;

        client.GetString("version.json", 
                            msg => {
                                var jdata = JSON.Parse(msg);
                                svConfigVersion = jdata["data_ver"].AsInt;
                            });
        // Stays 0 when the request fails, so NeedConfigsUpdate is then false for any non-negative
        // local version.
        return svConfigVersion;
    }

    public static void DownloadConfig(string address) {
        string fname = FilesTool.BuildPath2Runtime("config.zip");
        DownloadConfigZip(address, fname);
        UnpackConfigZip();

        Debug.Log($"Preloader.Download> Done. Got config version: {GSV.CCONFIG_VER}");
    }

    public static string GetMetaServerAddress(string appVersion) {
        var bmap = GetBuildMappingFromWeb("buildsmap.example");
        if (bmap != null) {
            var rec = IsAppVersionInMap(appVersion, bmap);
            if (rec != null) {
                return rec.meta;
            }
        }

        Debug.LogWarning("GetMetaServerAddress> App version not contains in list: " + appVersion);
        // An empty string means no meta server was found; Preloader treats it as a need for an app
        // update.
        return String.Empty;
    }

    public static bool NeedConfigsUpdate(int configVersion, string address) {
        return configVersion < GetServerConfigVersion(address);
    }

    public static void ConfigUpdateRoutine(int configVersion, string address) {
        if (NeedConfigsUpdate(configVersion, address)) {
            DownloadConfig(address);
        }
    }

    public static bool WebServerPresent(string address) {
        XNetClient client = new XNetClient(address);
        bool ispresent = false;
        // Any successful fetch of index.html counts as present; on error XNetClient logs and this
        // returns false.
        client.GetString("index.html", msg => ispresent = true);
        return ispresent;
    }
}

[Serializable]
public class BMappingRec {
    public string ver, os, status, meta;
}
