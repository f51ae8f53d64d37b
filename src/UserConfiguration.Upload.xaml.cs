/*
 * Sends the configuration exported by exportToJson to a web service as a JSON POST body and shows
 * the server's reply text in a message box. The host and company fields of the class choose the
 * target server and the company name sent.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using log4net;
using log4net.Appender;
using MaterialDesignColors.ColorManipulation;
using MaterialDesignThemes.Wpf;
using MdXaml;
using MessageBox = System.Windows.MessageBox;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json.Linq;

namespace FlexiDesktop
{
    public partial class UserConfiguration : Window, INotifyPropertyChanged
    {
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var client = new RestClient("https://" + host);
                var request = new RestSharp.RestRequest("/flexiwebservice/rest/service/uploadConfiguration", Method.Get);
                request.Authenticator = new HttpBasicAuthenticator("YOUR_USERNAME", "YOUR_PASSWORD");
                // The request starts as GET and is switched to POST here, before the body
                // parameter below is added.
                request.Method = Method.Post;
                request.AddHeader("Accept", "application/json");
                var body = new JObject();
                body.Add("device_id", System.Environment.MachineName);
                body.Add("file_config", exportToJson());
                body.Add("company_name", company);
                request.AddParameter("application/json", body.ToString(), ParameterType.RequestBody);
                // Execute returns the response instead of throwing on an HTTP error status, so a
                // rejected upload shows the server's reply rather than the error box.
                var content = client.Execute(request).Content;
                MessageBox.Show(content, "Upload");
            }
            catch
            {
                MessageBox.Show("failed to upload config", "Error");
            }
        }
    }
}
