/*
 * Moves whole files to and from an FTP server with the credentials and host given at construction.
 * Each call builds its own request whose address is the host string with the path simply appended,
 * so paths must begin with a slash when the host ends without one. Downloads are read completely
 * as code page 1252 text; uploads send the whole string in one write.
 */
using System;
using System.IO;
using Resto.Front.Api;
using System.Net;
using System.Text;

namespace LormeDor.Front.PelriRen.Ftp
{
    internal class FtpClient
    {
        private string _username { get; set; }
        private string _pass { get; set; }
        private string _host { get; set; }

        public FtpClient(string username, string pass, string host)
        {
            PluginContext.Log.Info("FtpClient instatnce constructed!");
            PluginContext.Log.Info("Username: " + username);
            PluginContext.Log.Info("Host: " + host);
            _username = username;
            _pass = pass;
            _host = host;
        }

        public string DataDownload(string filename)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest) WebRequest.Create(_host + filename);
                request.Credentials = new NetworkCredential(_username, _pass);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                using (FtpWebResponse response = (FtpWebResponse) request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream, Encoding.GetEncoding(1252)))
                {
                    // ReadToEnd loads the whole file into memory, and the text keeps its original
                    // line endings, which CsvProcessor later splits on.
                    string data = sr.ReadToEnd();
                    PluginContext.Log.Info("Download File Complete, status " + response.StatusDescription);
                    return data;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"DataDownload Error \n {ex}");
                // The details stay only in the log; the caller gets a new exception with an empty
                // message, and DownloadCustomers passes it on to its own callers without catching
                // it.
                throw new Exception("");
            }
            
        }

        /// <summary>
        /// Sends the content as UTF-8 with a 10 second timeout. Failures are logged and rethrown to
        /// the caller.
        /// </summary>
        public void FileUpload(string filename, string content)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(_host + filename);
                request.Credentials = new NetworkCredential(_username, _pass);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Timeout = 10000;
               
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                // ContentLength is the UTF-8 byte count, not the character count, so text with
                // non-ASCII characters is sized correctly.
                request.ContentLength = bytes.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
                
                PluginContext.Log.Info("Upload report Complete");

            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Upload report error " +
                                    $"\n{e}");
                throw;
            }
            
        }
    }
}
