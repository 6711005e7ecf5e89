/*
 * Builds a throwaway copy of the repository's config folder and the saved run folders for 70013,
 * 70014 and area_1 under a unique temp folder, then makes its work folder the current directory.
 * Each test class derives from Sandbox, so xUnit runs the constructor before every test and
 * Dispose after it, and tests run one at a time because they share the process's current
 * directory.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A scratch copy of the repository's config/ and run/ with the working folder one level below, where
/// FilesTool looks (../config, ../run); each test gets fresh saved records.
/// </summary>
public abstract class Sandbox : IDisposable
{
    /// <summary>
    /// CallerFilePath supplies this source file's compile-time path, so two levels up from
    /// tests/PartTests is the repository root.
    /// </summary>
    static readonly string Repo = FindRepo();
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "part-tests-" + Guid.NewGuid().ToString("N"));

    static string FindRepo([CallerFilePath] string source = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", ".."));

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }

    protected Sandbox()
    {
        Copy(Path.Combine(Repo, "config"), Path.Combine(Root, "config"));
        Copy(Path.Combine(Repo, "run", "70013"), Path.Combine(Root, "run", "70013"));
        Copy(Path.Combine(Repo, "run", "70014"), Path.Combine(Root, "run", "70014"));
        Copy(Path.Combine(Repo, "run", "area_1"), Path.Combine(Root, "run", "area_1"));
        Directory.CreateDirectory(Path.Combine(Root, "work"));
        Directory.SetCurrentDirectory(Path.Combine(Root, "work"));
        GuidGen.Init(1000);
    }

    protected string RunFile(string name) => File.ReadAllText(Path.Combine(Root, "run", name));

    public void Dispose()
    {
        // The process leaves Root before the recursive delete, so the folder being removed is not
        // its current directory.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(Root, true);
    }
}
