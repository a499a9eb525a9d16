using System;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace UploadHelper
{
    /// <summary>
    /// HttpUploadHelper helps in uploading files to web server
    /// </summary>
    public class HttpUploadHelper
    {
        /// <summary>
        /// String Message
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="files">file path collection</param>
        /// <param name="form">collection of name value pairs</param>
        /// <returns>return response string status out </returns>
        public static string Upload(string url, UploadFile[] files, NameValueCollection form)
        {
            // Sends the request through the overload below and returns the whole response body as
            // text.
            HttpWebResponse res = Upload((HttpWebRequest)WebRequest.Create(url), files, form);
            using (var stream = res.GetResponseStream())
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
        /// <summary>
        /// private constructor (disable object creation)
        /// </summary>
        private HttpUploadHelper()
        {
        }

        /// <summary>
        /// Builds a multipart/form-data POST with the file parts first, then one string part per
        /// form key, then the closing boundary. Each part's stream is disposed whether the upload
        /// completes or throws, and the exception is rethrown.
        /// </summary>
        public static HttpWebResponse Upload(HttpWebRequest req, UploadFile[] files, NameValueCollection form)
        {
            var mimeParts = new List<MimePart>();
            try
            {
                int i = 0;
                var boundaryStr = "---------------------";
                
                foreach (var item in files)
                {
                    var httpPart = new StreamMimePart();
                    // NOTE: Amazon uses "file1", "file2" as upload file names, hence 
                    // added this hack to accomodate both signatures
                    if (String.IsNullOrEmpty(item.FieldName))
                    {
                        // Only parts with an empty field name are numbered, in order: file0, file1
                        // and so on.
                        item.FieldName = "file" + (i++);

                    }
                    httpPart.Headers["Content-Disposition"] = "form-data; name=\"" + item.FieldName + "\"; filename=\"" + item.FileName + "\"";
                    httpPart.Headers["Content-Type"] = item.ContentType;
                    httpPart.SetStream(item.Data);
                    mimeParts.Add(httpPart);
                }
                foreach (var key in form.AllKeys)
                {
                    var httpPart = new StringMimePart();
                    httpPart.Headers["Content-Disposition"] = "form-data; name=\"" + key + "\"";
                    httpPart.StringData = form[key];
                    mimeParts.Add(httpPart);
                }

                // The boundary changes per call with the clock ticks in hex. For example, ticks of
                // 255 give "---------------------ff". The boundary must not occur inside any
                // part's data.
                var boundary = boundaryStr + DateTime.Now.Ticks.ToString("x");
                req.ContentType = "multipart/form-data; boundary=" + boundary;
                req.Method = "POST";
                req.Accept = "*/*";
                long contentLength = 0;
                byte[] footer = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                // This loop must run before the write loop, because it also builds the Header
                // bytes that the write loop sends.
                foreach (var part in mimeParts)
                    contentLength += part.GenerateHeaderFooterData(boundary);
                // ContentLength must equal the bytes actually written. For example, two parts with
                // 100-byte headers and 50 bytes of data count 152 each, giving 304 plus a footer
                // of boundary length + 6.
                req.ContentLength = contentLength + footer.Length;
                
                byte[] buffer = new byte[8192];
                byte[] crlf = Encoding.UTF8.GetBytes("\r\n");
                int read;
                string debugStr = string.Empty;
                int tCount = 0;
                var output = req.GetRequestStream();
                foreach (var part in mimeParts){
                
                    output.Write(part.Header, 0, part.Header.Length);
                    debugStr+=Encoding.UTF8.GetString(part.Header);
                    UnityEngine.Debug
                               .Log (debugStr);
                    tCount+=part.Header.Length;
                    // Data is read from its current position to the end, while the length counted
                    // earlier is the full Data.Length. The stream must therefore start at position
                    // 0.
                    while ((read = part.Data.Read(buffer, 0, buffer.Length)) > 0){
                        output.Write(buffer, 0, read);
                        debugStr+=Encoding.UTF8.GetString(buffer, 0, read);
                    UnityEngine.Debug
                               .Log (debugStr);
                        tCount+=read;
                    }
                    (part.Data).Dispose();
                    // This CRLF after each part's data is the "+ 2" counted in
                    // GenerateHeaderFooterData.
                    output.Write(crlf, 0, crlf.Length);
                    debugStr+=Encoding.UTF8.GetString(crlf);
                    UnityEngine.Debug
                               .Log (debugStr);
                    tCount+=crlf.Length;
                }
                UnityEngine.Debug
                           .Log (debugStr);
                

                UnityEngine.Debug
                           .Log (tCount+" vs "+contentLength);
                UnityEngine.Debug
                           .Log ("footer length: "+footer.Length);
                output.Write(footer, 0, footer.Length);
                debugStr+=Encoding.UTF8.GetString(footer);
                UnityEngine.Debug
                           .Log (debugStr);

                // GetResponse throws a WebException on an error status, which reaches the catch
                // below.
                return (HttpWebResponse)req.GetResponse();
            }
            catch
            {
                // Parts written above were already disposed. Calling Stream.Dispose again on them
                // has no effect.
                foreach (var part in mimeParts)
                    if (part.Data != null)
                        part.Data.Dispose();
                throw;
            }
        }
    }
    /// <summary>
    /// Abstract Base class for generating a section 
    /// for the multipart message body
    /// </summary>
    public abstract class MimePart
    {
        /// <summary>
        /// Headers are written in the order they were added.
        /// </summary>
        NameValueCollection _headers = new NameValueCollection();
        byte[] _header;
        /// <summary>
        /// protected constructor so the class can be used as base
        /// </summary>
        protected MimePart()
        {
        }
        /// <summary>
        /// Header name values
        /// </summary>
        public NameValueCollection Headers
        {
            get { return _headers; }
        }
        /// <summary>
        /// Object Data
        /// </summary>
        public abstract Stream Data { get; }
        /// <summary>
        /// Generated Header (MIME)
        /// </summary>
        public byte[] Header
        {
            get { return _header; }
        }
        /// <summary>
        /// generate the header and footer
        /// return the total length for the mime section
        /// </summary>
        /// <param name="boundary">boundary value</param>
        /// <returns></returns>
        public long GenerateHeaderFooterData(string boundary)
        {
            // The header layout is "--boundary", CRLF, one "Key: value" line per header, then a
            // blank line.
            StringBuilder sb = new StringBuilder();
            sb.Append("--");
            sb.Append(boundary);
            sb.Append("\r\n");
            foreach (string key in _headers.AllKeys)
            {
                sb.Append(key);
                sb.Append(": ");
                sb.Append(_headers[key]);
                sb.Append("\r\n");
            }
            sb.Append("\r\n");
            _header = Encoding.UTF8.GetBytes(sb.ToString());
            // Counts the header bytes, the full data length and 2 for the CRLF that follows the
            // data. Data must be set and must support Length.
            return _header.Length + Data.Length + 2;
        }
    }
    /// <summary>
    /// Stream implementation of MimePart
    /// </summary>
    public class StreamMimePart : MimePart
    {
        Stream _data;
        /// <summary>
        /// default constructor
        /// </summary>
        public StreamMimePart()
            : base()
        {
        }
        /// <summary>
        /// string data
        /// </summary>
        /// <param name="stream">{stream}</param>
        public void SetStream(Stream stream)
        {
            this._data = stream;
        }
        /// <summary>
        /// stream 
        /// </summary>
        public override Stream Data
        {
            get { return _data; }
        }
    }
    /// <summary>
    /// String implementation of MimePart
    /// </summary>
    public class StringMimePart : MimePart
    {
        Stream _data;
        public StringMimePart()
            : base()
        {
        }
        /// <summary>
        /// string data
        /// </summary>
        public string StringData
        {
            // The value is encoded as UTF-8 when assigned, and each assignment replaces the
            // stream.
            set { _data = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(value)); }
        }
        /// <summary>
        /// stream 
        /// </summary>
        public override Stream Data
        {
            get { return _data; }
        }
    }
    /// <summary>
    /// UploadFile contains the uploaded file stream, 
    /// field name, file name and content type which is used for generating MIME headers
    /// </summary>
    public class UploadFile
    {
        Stream _data;
        string _fieldName;
        string _fileName;
        string _contentType;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">File stream</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="fileName">Name of the file</param>
        /// <param name="contentType">Content type (eg. Image/JPEG)</param>
        public UploadFile(Stream data, string fieldName, string fileName, string contentType)
        {
            // Once passed to HttpUploadHelper.Upload, the stream is disposed by that method.
            _data = data;
            _fieldName = fieldName;
            _fileName = fileName;
            _contentType = contentType;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="contentType">Content type (eg. image/jpeg)</param>
        public UploadFile(string fileName, string fieldName, string contentType)
            : this(File.OpenRead(fileName), fieldName, Path.GetFileName(fileName), contentType)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName">File name</param>
        public UploadFile(string fileName)
            : this(fileName, null, "application/octet-stream")
        {
        }
        /// <summary>
        /// File Data
        /// </summary>
        public Stream Data
        {
            get { return _data; }
            set { _data = value; }
        }
        /// <summary>
        /// Name of the field
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }
        /// <summary>
        /// name of the file
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        /// <summary>
        /// Content type of the file (Image/jpeg, etc)
        /// </summary>
        public string ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }
    }
}
