/*
 * Reads and writes text and JSON files under a fixed root of "../", with runtime data kept in a
 * "run" subfolder and config in a "config" subfolder. SaveDB and LoadDB add ".json" to the name
 * and pass ObjectGuid values through the custom converter. Every write uses UTF-8 without a byte
 * order mark.
 */
using System;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


public static class FilesTool
{

    /// <summary>
    /// A relative root, so every path depends on the process working directory.
    /// </summary>
    private static string devDataPath = "../";

    public static bool FileExistRT(string fname)
    {
        string fpath = BuildPath2Runtime(fname);
        return File.Exists(fpath);
    }
    public static string LoadFileRT(string fileName)
    {
        var path = BuildPath2Runtime(fileName);
        // A missing runtime file gives an empty string instead of an exception.
        if (File.Exists(path) == false) return String.Empty;
        return File.ReadAllText(path, Encoding.UTF8);
    }

    /// <summary>
    /// No existence check here, so a missing config file throws FileNotFoundException from
    /// File.ReadAllText.
    /// </summary>
    public static string LoadFileCFG(string fileName) => File.ReadAllText(BuildPath2Config(fileName), Encoding.UTF8);

    public static void SaveDB <T>(string fname, T data) where T : class
    {
        UTF8Encoding encodingWithoutBOM = new UTF8Encoding(false);
        // Enums are written as numbers because no StringEnumConverter is passed. LoadDB can still
        // read them back, since that converter also accepts integers.
        string data_str = JsonConvert.SerializeObject(data, Formatting.Indented, new CustomObjectGUIDConverter());
        File.WriteAllText(BuildPath2Runtime(fname + ".json"), data_str, encodingWithoutBOM);
    }
    public static T LoadDB<T>(string fname) where T : class
    {
        var data_str = LoadFileRT(fname + ".json");
        return JsonConvert.DeserializeObject<T>(data_str, new JsonConverter [] {new StringEnumConverter(), new CustomObjectGUIDConverter()});
    }

    public static void SaveJSONStringRT(string fname, string data)
    {
        UTF8Encoding encodingWithoutBOM = new UTF8Encoding(false);
        File.WriteAllText(BuildPath2Runtime(fname), data, encodingWithoutBOM);
    }
    public static void Append2FileRT(string fname, string data)
    {
        UTF8Encoding encodingWithoutBOM = new UTF8Encoding(false);
        // Appends to the end of the file and creates it if it does not exist.
        File.AppendAllText(BuildPath2Runtime(fname), data, encodingWithoutBOM);
    }
    public static string GetAppPath()
    {
        return devDataPath;
    }

    /// <summary>
    /// Example: "items.json" becomes "../run/items.json", using the platform's separator.
    /// </summary>
    public static string BuildPath2Runtime(string fname) => Path.Combine(Path.Combine(devDataPath, "run"), fname);
    public static string BuildPath2Config(string fname) => Path.Combine(Path.Combine(devDataPath, "config"), fname);
    public static string BuildPath2AppCache(string fname) => Path.Combine(devDataPath, fname);
}
