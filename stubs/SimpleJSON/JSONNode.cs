// Stand-in for SimpleJSON's JSONNode: a node of parsed JSON; the parsing is handed to Newtonsoft.Json.
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JToken token; // null for a missing key

        private JSONNode(JToken token)
        {
            this.token = token;
        }

        public static JSONNode Parse(string aJSON)
        {
            // Date-like strings stay strings
            var reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None };
            return new JSONNode(JToken.ReadFrom(reader));
        }

        // A missing key (or a node that is no object) gives an empty node
        public JSONNode this[string aKey]
        {
            get { return new JSONNode((token as JObject)?[aKey]); }
        }

        // A string's value; any other node's JSON text; "" when missing
        public string Value
        {
            get
            {
                if (token == null)
                    return "";
                return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            }
        }

        private double Number
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        public float AsFloat
        {
            get { return (float)Number; }
        }

        public int AsInt
        {
            get { return (int)Number; }
        }

        // Compact JSON text
        public override string ToString()
        {
            return token == null ? "" : token.ToString(Formatting.None);
        }

        public static implicit operator float(JSONNode d)
        {
            return d is null ? 0f : d.AsFloat;
        }

        public static implicit operator string(JSONNode d)
        {
            return d?.Value;
        }
    }
}
