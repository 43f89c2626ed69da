/*
 * Wraps Newtonsoft.Json for untyped data: Encode writes objects with dates in DateTimeFormat, and
 * Decode turns the parsed token tree into Hashtable, ArrayList and plain values, converting
 * strings of the same 19-character date shape back into DateTime. Callers can therefore round-trip
 * Hashtable data through a string to copy it.
 */
using System;
using System.Collections;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Linq;

using System.Collections.Generic;

namespace MeltaZa.Utils
{
    public class JSON
    {
        /// <summary>
        /// Null, and any object whose ToString gives "null", encode as an empty string; strings are
        /// returned as they are, without quotes.
        /// </summary>
        public static string Encode(object o)
        {
            if (o == null || o.ToString() == "null") return "";
            if (o != null && (o.GetType() == typeof(string) || o.GetType() == typeof(String))) {
                return o.ToString();
            }

            IsoDateTimeConverter dateTimeConvert = new IsoDateTimeConverter();
            // DateTimeFormat is read on each call, so changing it affects later encodes, while the
            // date detection in toObject stays fixed to the 19-character shape.
            dateTimeConvert.DateTimeFormat = DateTimeFormat;
            
            return JsonConvert.SerializeObject(o, dateTimeConvert);
        }

        public static object Decode(string json)
        {
            // An empty input decodes to an empty string, not null. If the JSON itself is a quoted
            // string, it is parsed a second time, and kept as it is when it holds no JSON.
            if (string.IsNullOrEmpty(json)) return "";

            Object o = JsonConvert.DeserializeObject(json);

            if (o != null && (o.GetType() == typeof(string) || o.GetType() == typeof(String))) {
                try {
                    o = JsonConvert.DeserializeObject(o.ToString());
                } catch (JsonReaderException) {
                }
            }

            Object jsonObject = toObject(o);
            return jsonObject;
        }


        public static object Decode(string json, System.Type type)
        {
            return JsonConvert.DeserializeObject(json, type);
        }


        /// <summary>
        /// JSON objects become Hashtables and lists become ArrayLists, converted recursively; a
        /// JValue is unwrapped and its value converted again, so string values still get the date
        /// check.
        /// </summary>
        private static object toObject(object o)
        {
            if (o == null) return null;
            
            //"2010-07-08T00:00:00"
            if (o.GetType() == typeof(string)) { //自动识别时间格式(JS序列化的对象保存采用了默认）
                string date_string = o.ToString();
                
                // Matches only the yyyy-MM-ddTHH:mm:ss shape, by length and separator positions; a
                // string that fits the shape but is no valid date makes Convert.ToDateTime throw
                // FormatException.
                if (date_string.Length == 19 && date_string[10] == 'T' && date_string[4] == '-' && date_string[13] == ':') {
                    o = Convert.ToDateTime(o);
                }
                
                return o; // 当字符串按照上面else的逻辑处理后，会出现BUG，"3:30"转换为DateTime对象了。
            }

            if (o is JObject) {
                JObject jo =(JObject)o;
                Hashtable h = new Hashtable();
                foreach(KeyValuePair<string, JToken> item in jo) {
                    h[item.Key] = toObject(item.Value);
                }

                return h;
            }
            else if (o is IList) {
                ArrayList list = new ArrayList();
                list.AddRange(o as IList);

                for(int i=0,c=list.Count; i<c; i++) {
                    list[i] = toObject(list[i]);
                }

                return list;
            }
            else if (typeof(JValue) == o.GetType()) {
                JValue jv = (JValue)o;
                return toObject(jv.Value);
            }
            else {
                return o; //原始数据得以保存
            }
        }

        public static string DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";
    }
}
