/*
 * Reads an HttpListenerRequest once, in the constructor, into headers, parameters and uploaded
 * files. Query string values are added first, so body values with the same name replace them. A
 * multipart body is split into file parts and field parts. JSON and urlencoded bodies only add
 * parameters, and a body of any other content type is left unread. The input stream is consumed,
 * so it cannot be read again after construction.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;

namespace FileServer
{
    /// <summary>
    /// 请求数据
    /// </summary>
    public class RecData
    {
        /// <summary>
        /// 请求头,名称不区分大小写,值为 string[],没有的请求头为空数组
        /// </summary>
        public Hashtable Header_Data = new HeaderTable();

        /// <summary>
        /// 请求参数,来自查询字符串和请求体,JSON里不是字符串的值保留JSON文本
        /// </summary>
        public Hashtable Param_Data = new Hashtable();

        /// <summary>
        /// 上传的文件,文件名和内容
        /// </summary>
        public List<KeyValuePair<string, byte[]>> File_Data = new List<KeyValuePair<string, byte[]>>();

        /// <summary>
        /// 读取请求
        /// </summary>
        public RecData(HttpListenerRequest request)
        {
            foreach (string name in request.Headers.AllKeys)
            {
                // GetValues keeps every value of a repeated header, so two Accept headers give a
                // two-element array.
                Header_Data[name] = request.Headers.GetValues(name);
            }
            AddParams(request.QueryString);
            // A request without a body, such as a GET, keeps only its headers and query
            // parameters.
            if (!request.HasEntityBody)
            {
                return;
            }
            string contentType = request.ContentType ?? "";
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                // The StreamContent is given the request's Content-Type, boundary included, so
                // ReadAsMultipartAsync can split the parts. Each .Result blocks this thread until
                // that part is read.
                StreamContent content = new StreamContent(request.InputStream);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                foreach (HttpContent part in content.ReadAsMultipartAsync().Result.Contents)
                {
                    ContentDispositionHeaderValue disposition = part.Headers.ContentDisposition;
                    // A part whose Content-Disposition has a filename is stored as a file. Quotes
                    // are trimmed, so filename="a.txt" becomes a.txt. All other parts are fields,
                    // and a repeated field name keeps the last value.
                    if (disposition.FileName != null)
                    {
                        File_Data.Add(new KeyValuePair<string, byte[]>(disposition.FileName.Trim('"'), part.ReadAsByteArrayAsync().Result));
                    }
                    else
                    {
                        Param_Data[disposition.Name.Trim('"')] = part.ReadAsStringAsync().Result;
                    }
                }
                return;
            }
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var property in JObject.Parse(body).Properties())
                {
                    // String values are stored unquoted, while other values keep compact JSON
                    // text. For example, {"n":5} stores "5" and {"o":{"a":1}} stores {"a":1}.
                    Param_Data[property.Name] = property.Value.Type == JTokenType.String ? property.Value.ToString() : property.Value.ToString(Newtonsoft.Json.Formatting.None);
                }
            }
            else if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                AddParams(HttpUtility.ParseQueryString(body));
            }
        }

        private void AddParams(NameValueCollection values)
        {
            foreach (string name in values.AllKeys)
            {
                // A value without a name, such as "?abc", comes back under a null key. Hashtable
                // rejects null keys, so such values are skipped.
                if (name != null)
                {
                    // The indexer joins repeated values with commas, so ?a=1&a=2 stores "1,2".
                    Param_Data[name] = values[name];
                }
            }
        }

        /// <summary>
        /// 请求头表,没有的请求头读作空数组
        /// </summary>
        private class HeaderTable : Hashtable
        {
            public HeaderTable() : base(StringComparer.OrdinalIgnoreCase)
            {
            }

            public override object this[object key]
            {
                // A missing header reads as an empty array, so callers can loop over it without a
                // null check. ContainsKey still reports the header as absent.
                get { return base[key] ?? new string[0]; }
                set { base[key] = value; }
            }
        }
    }
}
