/*
 * Reads a split text row cell by cell. Each call consumes the next column, so fields must be read
 * in file order.
 */
using System.Globalization;

public class RowParser {
    public string[] data;
    public int _column;
    public RowParser(string[] data) {
        this.data = data;
    }
    public string String() => data[_column++];
    public float Float(float defaultVal = 0.0f) {
        string s = data[_column++];
        float result = defaultVal;
        // If parsing fails, the default value is kept.
        if (!float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) result = defaultVal;
        // Truncates toward zero to two decimals, so 3.14159 gives 3.14 and -1.239 gives -1.23.
        result = ((int)((decimal)result * 100)) * 0.01f;
        return result;
    }
    public int Int(int defaultVal = 0) {
        string s = data[_column++];
        int result = defaultVal;
        // As with Float, a failed parse gives defaultVal.
        if (!int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) result = defaultVal;
        return result;
    }
    public bool Bool(bool defaultVal = false) {
        string s = data[_column++];
        bool result = defaultVal;
        // Any non-empty cell counts as true, whatever its text, and only an empty cell returns
        // defaultVal.
        if (s.Length > 0) result = true;
        return result;
    }
    public T Enum<T>(T defaultVal = default) where T: struct {
        string s = data[_column++];
        T result = defaultVal;
        // A failed parse gives defaultVal.
        if (!System.Enum.TryParse(s, true, out result)) result = defaultVal;
        return result;
    }
}
