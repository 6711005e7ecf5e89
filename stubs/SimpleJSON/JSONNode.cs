// Stand-in for SimpleJSON's JSONNode: a node over Newtonsoft.Json's JToken.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JToken _token;
        JSONNode(JToken token) { _token = token ?? JValue.CreateNull(); }

        public static JSONNode Parse(string aJSON) => new JSONNode(JToken.Parse(aJSON));

        public JSONNode this[int index] =>
            new JSONNode(_token is JArray a && index >= 0 && index < a.Count ? a[index] : null);

        public JSONNode this[string key]
        {
            get => new JSONNode((_token as JObject)?[key]);
            set { if (_token is JObject o) o[key] = value?._token ?? JValue.CreateNull(); }
        }

        public IEnumerable<JSONNode> Values =>
            _token is JContainer c ? (c is JObject o ? o.PropertyValues() : c.Children()).Select(t => new JSONNode(t)) : Enumerable.Empty<JSONNode>();

        /// <summary>
        /// Private in this stub; SimpleJSON's JSONNode has a public Value property, here reachable
        /// only through the string conversion.
        /// </summary>
        string Value => _token switch
        {
            JValue { Type: JTokenType.Null or JTokenType.Undefined } => null,
            JValue { Type: JTokenType.Boolean } b => (bool)b ? "true" : "false",
            JValue v => System.Convert.ToString(v.Value, CultureInfo.InvariantCulture),
            _ => "",
        };

        public int AsInt
        {
            get
            {
                if (_token is JValue { Type: JTokenType.Integer or JTokenType.Float or JTokenType.Boolean } v) return (int)System.Convert.ToDouble(v.Value, CultureInfo.InvariantCulture);
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)d : 0;
            }
        }

        public static implicit operator string(JSONNode d) => d?.Value;
        public static implicit operator JSONNode(long n) => new JSONNode(new JValue(n));

        public override string ToString() => _token.ToString(Formatting.None);
    }
}
