// Stand-in for the JSONObject class of the JSON plug-in that the updater was written with, over Newtonsoft.Json.
// list: an array's elements or an object's values, in order; ToString(): a string's own value, a number's or
// bool's text, an array's or object's JSON text, so that a nested value parses again. Bad JSON throws.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    public List<JSONObject> list = new List<JSONObject>();

    JToken mToken;

    public JSONObject(string _text)
        : this(JToken.Parse(_text))
    {
    }

    JSONObject(JToken _token)
    {
        mToken = _token;
        IEnumerable<JToken> items = _token is JObject ? ((JObject)_token).PropertyValues() : _token.Children();
        foreach (JToken item in items)
        {
            list.Add(new JSONObject(item));
        }
    }

    public override string ToString()
    {
        JValue value = mToken as JValue;
        return value != null ? value.ToString(CultureInfo.InvariantCulture) : mToken.ToString(Formatting.None);
    }
}
