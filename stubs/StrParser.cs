// Stand-in for the maker's Valritix.Generel.Parser library: text parsers, JSON handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace Valritix.Generel.Parser
{
    public abstract class StrParser
    {
        public abstract string Extension { get; }

        public abstract string Serialize(object obj);

        public abstract T Deserialize<T>(string str);
    }

    public class JsonParser : StrParser
    {
        /// <summary>
        /// Indents the written text when true.
        /// </summary>
        public bool Format { get; set; }

        public override string Extension => "json";

        public override string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Format ? Formatting.Indented : Formatting.None);
        }

        public override T Deserialize<T>(string str)
        {
            return JsonConvert.DeserializeObject<T>(str);
        }
    }
}
