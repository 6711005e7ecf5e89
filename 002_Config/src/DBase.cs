/*
 * Routes saving and loading of data objects through FilesTool, and ties each loaded DataObject to
 * the file it came from so it can later be saved without naming a path again.
 */
using System;
using System.Collections.Generic;

public static class DBase {
    public static void SaveDB<T>(T data) where T : DataObject {
        if (data.savePath != string.Empty) {
            FilesTool.SaveDB(data.savePath, data);
        }
        else {
            throw new ArgumentNullException($"SaveDB> try to save no file named object. guid: {data.Guid.Value}");
        }
    }
    public static void SaveDB<T>(string fname, T data) where T : class
    {
        FilesTool.SaveDB(fname, data);
    }

    public static T LoadDB<T>(string fname) where T : class, new() 
    {
        T obj = FilesTool.LoadDB<T>(fname);
        // Remembering fname here is what lets SaveDB(data) write back to the same file later;
        // objects of other types are returned exactly as loaded.
        if (obj is DataObject)
        {
            (obj as DataObject).savePath = fname;
        }
        return obj;
    }
    public static List<T> LoadArrayDB<T>(string fname) where T : DataObject
    {
        return FilesTool.LoadDB<List<T>>(fname);
    }
}
