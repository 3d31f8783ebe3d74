/*
 * Builds and sends HTTP POST requests and returns the response body read as UTF-8. Two overloads
 * build a multipart/form-data body in a MemoryStream: text fields first, then either one byte
 * array or the contents of the listed files that exist. They then set ContentLength from the
 * finished buffer and copy it into the request stream in one write. The third posts a JSON string
 * as the raw body with a 30-second timeout. The form methods return an empty string on any
 * exception, while the JSON method returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace MyServer.FileServer
{
    /// <summary>
    /// HTTP请求工具类
    /// </summary>
    public static class HTTPUtil
    {
        /// <summary>
        /// Posts the pam fields plus one file part named "file" holding filesData under a fixed
        /// file name. An empty string comes back both when the try throws and when the server sends
        /// an empty body, so callers cannot tell the two apart.
        /// </summary>
        public static string SendPost_Form_Data(string url, Dictionary<string, object> pam, byte[] filesData, Dictionary<string, string> headers = null)
        {
            try
            {
                HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                CookieContainer cookieContainer = new CookieContainer();
                httpWebRequest.CookieContainer = cookieContainer;
                httpWebRequest.AllowAutoRedirect = true;
                httpWebRequest.Method = "POST";
                // The tick count written in hexadecimal serves as the multipart delimiter, so
                // calls made at different ticks use different boundaries.
                string boundary = DateTime.Now.Ticks.ToString("X");
                httpWebRequest.ContentType = "multipart/form-data;boundary=" + boundary;
                if (headers != null && headers.Count > 0)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        // Restricted headers such as Content-Length cannot be added this way; the
                        // resulting exception is caught below and the method returns an empty
                        // string.
                        httpWebRequest.Headers.Add(header.Key, header.Value);
                    }
                }

                byte[] beginBoundary = Encoding.UTF8.GetBytes("--" + boundary + "\r\n");
                // Each field part already ends with CRLF through the template, but the file bytes
                // do not, so the leading CRLF here terminates the file content before the closing
                // delimiter.
                byte[] endBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                MemoryStream memoryStream = new MemoryStream();
                string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";
                if (pam != null && pam.Count > 0)
                {
                    foreach (KeyValuePair<string, object> item in pam)
                    {
                        // The value is formatted with its string form, so a null value produces a
                        // field with empty content.
                        string formItem = string.Format(formdataTemplate, item.Key, item.Value);
                        byte[] formItemBytes = Encoding.UTF8.GetBytes(formItem);
                        memoryStream.Write(beginBoundary, 0, beginBoundary.Length);
                        memoryStream.Write(formItemBytes, 0, formItemBytes.Length);
                    }
                }

                string fileName = "文本分片上传";
                string fileHeader = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", "file", fileName);
                byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);
                memoryStream.Write(beginBoundary, 0, beginBoundary.Length);
                memoryStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                memoryStream.Write(filesData, 0, filesData.Length);
                memoryStream.Write(endBoundary, 0, endBoundary.Length);
                // The whole body is assembled in memory first so that the exact length is known
                // before the request stream is opened.
                httpWebRequest.ContentLength = memoryStream.Length;
                Stream requestStream = httpWebRequest.GetRequestStream();
                // Writing left the position at the end; without rewinding, Read would copy nothing
                // and the request would send zero bytes against a non-zero ContentLength.
                memoryStream.Position = 0L;
                byte[] postBytes = new byte[memoryStream.Length];
                memoryStream.Read(postBytes, 0, postBytes.Length);
                memoryStream.Close();
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();
                // The body is decoded as UTF-8 whatever charset the response declares.
                using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    string result = streamReader.ReadToEnd();
                    streamReader.Close();
                    memoryStream.Close();
                    httpWebResponse.Close();
                    httpWebRequest.Abort();
                    return result;
                }
            }
            catch (Exception)
            {
                // Network errors, HTTP error statuses raised by GetResponse and a null filesData
                // all end here.
                return "";
            }
        }
        /// <summary>
        /// 发送带附件的FORM表单,有附件上传
        /// </summary>
        /// <param name="url">url地址</param>
        /// <param name="pam">请求的参数字典</param>
        /// <param name="files">文件路径,不存在的文件会被跳过</param>
        /// <returns></returns>
        public static string SendPost_Form_Data(string url, Dictionary<string,object> pam,string[] files,Dictionary<string,string> headers = null)
        {
            try
            {
                HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                CookieContainer cookieContainer = new CookieContainer();
                httpWebRequest.CookieContainer = cookieContainer;
                httpWebRequest.AllowAutoRedirect = true;
                httpWebRequest.Method = "POST";
                string boundary = DateTime.Now.Ticks.ToString("X");
                httpWebRequest.ContentType = "multipart/form-data;boundary=" + boundary;
                if (headers != null && headers.Count > 0)
                {
                    foreach( KeyValuePair<string,string> header in headers)
                    {
                        httpWebRequest.Headers.Add(header.Key, header.Value);
                    }
                }
                byte[] beginBoundary = Encoding.UTF8.GetBytes("--" + boundary + "\r\n");
                byte[] endBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                // Between files this CRLF ends the previous file's bytes, because the file parts,
                // unlike the field parts, carry no trailing line break.
                byte[] newLine = Encoding.UTF8.GetBytes("\r\n");
                MemoryStream memoryStream = new MemoryStream();
                string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";
                if (pam!=null && pam.Count > 0)
                {
                    foreach (KeyValuePair<string, object> item in pam)
                    {
                        string formItem = string.Format(formdataTemplate, item.Key, item.Value);
                        byte[] formItemBytes = Encoding.UTF8.GetBytes(formItem);
                        memoryStream.Write(beginBoundary, 0, beginBoundary.Length);
                        memoryStream.Write(formItemBytes, 0, formItemBytes.Length);
                    }
                }
                List<string> fileList = new List<string>();
                // A null files array throws here and is caught, so the call returns an empty
                // string.
                foreach (string file in files)
                {
                    // Missing paths are dropped before any part is written, so the count below
                    // reflects only files that will actually be sent.
                    if (File.Exists(file))
                    {
                        fileList.Add(file);
                    }
                }
                int i = 0;
                foreach (string filePath in fileList)
                {
                    // Only the file name goes into the header, for example a path ending in
                    // "data\a.txt" is sent as "a.txt"; every file shares the field name "file".
                    string name = new FileInfo(filePath).Name;
                    string fileHeader = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", "file", name);
                    byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);
                    // The first file follows either a field part, which already ends with CRLF, or
                    // nothing, so the separator is written only from the second file on.
                    if (i > 0)
                    {
                        memoryStream.Write(newLine, 0, newLine.Length);
                    }
                    memoryStream.Write(beginBoundary, 0, beginBoundary.Length);
                    memoryStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                    byte[] buffer = new byte[1024];
                    int count;
                    FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    // Copies the file in 1024-byte chunks until Read returns 0 at end of file.
                    while ((count = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        memoryStream.Write(buffer, 0, count);
                    }
                    fileStream.Close();
                    i++;
                }
                // 没有文件时字段已以CRLF结尾,结束分隔符不再前置CRLF
                int skip = fileList.Count == 0 ? newLine.Length : 0;
                // For example, with two fields and no files the body ends "--boundary--\r\n" right
                // after the second field; with files, the full endBoundary supplies the CRLF that
                // closes the last file's bytes.
                memoryStream.Write(endBoundary, skip, endBoundary.Length - skip);
                httpWebRequest.ContentLength = memoryStream.Length;
                Stream requestStream = httpWebRequest.GetRequestStream();
                memoryStream.Position = 0L;
                byte[] postBytes = new byte[memoryStream.Length];
                memoryStream.Read(postBytes, 0, postBytes.Length);
                memoryStream.Close();
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();
                // The response is read to the end as UTF-8 and returned as one string.
                using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    string result = streamReader.ReadToEnd();
                    streamReader.Close();
                    memoryStream.Close();
                    httpWebResponse.Close();
                    httpWebRequest.Abort();
                    return result;
                }
            }
            catch (Exception)
            {
                // Unreadable files, network failures and HTTP error statuses all return this empty
                // string.
                return "";
            }
        }

        /// <summary>
        /// HTTP POST方式请求数据 
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="jsonStr">POST的数据</param>
        public static string SendPost_JSON(string url, string jsonStr, Dictionary<string, string> headers = null)
        {
            StringBuilder out_str = new StringBuilder();
            // The encoding runs outside the try, so a null jsonStr throws to the caller instead of
            // producing the null returned on other failures.
            byte[] byteArray = Encoding.GetEncoding("UTF-8").GetBytes(jsonStr);
            try
            {
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(url);
                myRequest.ContentType = "application/json";
                myRequest.Referer = url;
                myRequest.Accept = "*/*";
                // The timeout is in milliseconds, 30 seconds here, and covers opening the request
                // stream and waiting for the response.
                myRequest.Timeout = 30000;
                myRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727; .NET CLR 3.0.04506.648; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729)";
                myRequest.Method = "POST";
                // The length must equal the bytes written below; it is the UTF-8 byte count, so a
                // string with multi-byte characters gives a length larger than jsonStr.Length.
                myRequest.ContentLength = byteArray.Length;
                if (headers != null && headers.Count > 0)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        myRequest.Headers.Add(header.Key, header.Value);
                    }
                }

                Stream newStream = myRequest.GetRequestStream();
                newStream.Write(byteArray, 0, byteArray.Length);
                newStream.Flush();
                newStream.Close();

                // GetResponse throws for error statuses, so any non-success reply goes to the
                // catch and yields null instead of an error body.
                using (HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse())
                using (Stream receiveStream = myResponse.GetResponseStream())
                using (StreamReader readStream = new StreamReader(receiveStream, Encoding.GetEncoding("UTF-8")))
                {
                    out_str.Append(readStream.ReadToEnd());
                    readStream.Close();
                    receiveStream.Close();
                    myResponse.Close();
                }

                myRequest.Abort();

            }
            catch (System.Exception)
            {
                return null;
            }
            // Reached only after the full response has been read; the builder holds that single
            // body.
            return out_str.ToString();
        }
    }
}
