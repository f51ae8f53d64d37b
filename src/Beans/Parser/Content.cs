using System.Collections.Generic;

namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// The content of a server frame. One class receives the payload of every action_type, so
    /// only the members the frame's type carries are filled.
    /// </summary>
    public class Content
    {
        public long proc_time;
        public string action;
        public string message;
        public string type;
        public Page content;

        // INTERFACE
        public string module;
        public string instance_name;
        public string cloud_name;
        public string session_id;
        public string seq;
        public string access_token;

        // PERSONALIZATION
        public string return_status;
        public string return_message;
        public string value;
        public List<string> column_name;
        public List<List<string>> row_value;

        // DOWNLOAD_FILE, DOWNLOAD_MULTIPLE and WEB_MENU
        public string filename;
        public string extension;
        public string base64;
        public FileItem[] files;
        public string web_url;

        // NEGOTIATION and RE_ROUTE
        public string host;
        public string port;
        public string auth_type;
        public string username;
        public string password;
        public string company;
        public string reroute_cookie;

        // DEBUGGER
        public string[] lines;
        public string trigger;
        public List<string> breakpoints;
        public int current_line;
        public string[] variables;
        public Dictionary<string, object> local_variables;
        public string[] expressions;
        public string[] evaluations;
    }
}
