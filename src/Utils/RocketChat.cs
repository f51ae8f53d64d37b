/*
 * Wraps a chat server's REST API and a separate chatbot HTTP service using RestSharp, and reads
 * each reply with System.Text.Json nodes. Login must run first, because it stores the token and
 * user id that every later chat request sends as the X-User-Id and X-Auth-Token headers. The mode
 * field switches the history and send calls between channel and direct-message endpoints. Each
 * method creates its own client and parses the response body directly, so an empty or non-JSON
 * reply throws instead of returning a value. The two chatbot methods use fastApiUrl and
 * Util.userName rather than the login state.
 */
using RestSharp;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;

namespace FlexiDesktop.Utils
{
    public class RocketChat
    {
        public string token;
        public string userId;
        public string serverUrl;
        public string fastApiUrl;
        /// <summary>
        /// The value "user" selects the direct-message endpoints in getMessageHistory and
        /// sendMessage. Any other value, including null, selects the channel endpoints.
        /// </summary>
        public string mode;
        public string userName;
        public string roomId;
        public string sessionName;

        public RocketChat(string url, string fastApiUrl)
        {
            this.serverUrl = url;
            this.fastApiUrl = fastApiUrl;
        }

        /// <summary>
        /// The request is declared as GET, but ExecutePost sends it as a POST with the credentials
        /// as a JSON body. userName is assigned before the call, so it keeps its value even if the
        /// login fails. A reply without a data object throws when AsObject runs on the missing
        /// node.
        /// </summary>
        public void Login(string user, string password)
        {
            using var client = new RestClient(serverUrl);
            var request = new RestRequest("login", Method.Get);
            userName = user;
            request.AddJsonBody(new { user = user, password = password });
            var response = client.ExecutePost(request);
            JsonNode data = JsonNode.Parse(response.Content).Root["data"].AsObject();
            token = data["authToken"].ToString();
            userId = data["userId"].ToString();
        }

        /// <summary>
        /// Returns the raw channels array from the reply. A reply without that key throws.
        /// </summary>
        public JsonArray getChannel()
        {
            using var client = new RestClient(serverUrl);
            var request = new RestRequest("channels.list", Method.Get);
            request.AddHeader("X-User-Id", userId);
            request.AddHeader("X-Auth-Token", token);
            var response = client.ExecuteGet(request);
            return JsonNode.Parse(response.Content).Root["channels"].AsArray();
        }

        public JsonArray getIM()
        {
            using var client = new RestClient(serverUrl);
            var request = new RestRequest("im.list", Method.Get);
            request.AddHeader("X-User-Id", userId);
            request.AddHeader("X-Auth-Token", token);
            var response = client.ExecuteGet(request);
            return JsonNode.Parse(response.Content).Root["ims"].AsArray();
        }

        public JsonArray getUser()
        {
            using var client = new RestClient(serverUrl);
            var request = new RestRequest("users.list", Method.Get);
            request.AddHeader("X-User-Id", userId);
            request.AddHeader("X-Auth-Token", token);
            var response = client.ExecuteGet(request);
            return JsonNode.Parse(response.Content).Root["users"].AsArray();
        }

        /// <summary>
        /// The id is appended to the query string without escaping. Direct-message mode switches to
        /// im.history, but the reply is still read from the messages key.
        /// </summary>
        public JsonArray getMessageHistory(string id)
        {
            using var client = new RestClient(serverUrl);
            string url = "channels.history?roomId=" + id;
            if (mode == "user")
            {
                url = "im.history?roomId=" + id;
            }
            var request = new RestRequest(url, Method.Get);
            request.AddHeader("X-User-Id", userId);
            request.AddHeader("X-Auth-Token", token);
            var response = client.ExecuteGet(request);
            return JsonNode.Parse(response.Content).Root["messages"].AsArray();
        }

        /// <summary>
        /// A non-empty user chooses im.create with a username body. A null or empty user chooses
        /// channels.create with the channel name. The same check appears twice, so the endpoint and
        /// the body always agree.
        /// </summary>
        public string createRoom(string channel, string user)
        {
            using var client = new RestClient(serverUrl);
            string url = "channels.create";
            if (!string.IsNullOrEmpty(user))
            {
                url = "im.create";
            }
            var request = new RestRequest(url, Method.Get);
            request.AddHeader("X-User-Id", userId);
            request.AddHeader("X-Auth-Token", token);
            if (!string.IsNullOrEmpty(user))
            {
                request.AddJsonBody(new { username = user });
            }
            else
            {
                request.AddJsonBody(new { name = channel });
            }
            var response = client.ExecutePost(request);
            // The success field is cast to bool. If the field is missing or not a boolean, the
            // cast throws rather than falling through to the error string.
            JsonNode data = JsonNode.Parse(response.Content).Root["success"].AsValue();
            if ((bool)data == true)
            {
                return "success";

            }
            return "Error sending message";
        }

        public string sendMessage(bool isAll, string id, string message)
        {
            using var client = new RestClient(serverUrl);
            string url = "chat.postMessage";
            if (mode == "user")
            {
                url = "chat.sendMessage";
            }
            var request = new RestRequest(url, Method.Get);
            request.AddHeader("X-User-Id", userId);
            request.AddHeader("X-Auth-Token", token);
            // When isAll is true, the id argument is ignored and the message goes to the general
            // channel.
            string roomId = "#general";
            if (!isAll)
            {
                roomId = id;
            }
            if (mode == "user")
            {
                // The body is assembled by hand, and JsonEncodedText escapes the room id and
                // message. For example, a quote in the message becomes \" so the JSON stays well
                // formed. Null inputs become empty strings.
                string payload = "{\"message\": {\"rid\" : \"" + JsonEncodedText.Encode(roomId ?? string.Empty) + "\",\"msg\": \"" + JsonEncodedText.Encode(message ?? string.Empty) + "\"}}";
                request.AddJsonBody(payload);
            }
            else
            {
                request.AddJsonBody(new { channel = roomId, text = message });
            }
            var response = client.ExecutePost(request);
            JsonNode data = JsonNode.Parse(response.Content).Root["success"].AsValue();
            if ((bool)data == true)
            {
                return "success";

            }
            return "Error sending message";
        }

        public string createFastAPISession()
        {
            // The session name is always the same as the user name.
            sessionName = Util.userName;
            using var client = new RestClient(fastApiUrl);
            var request = new RestRequest("user.createsession", Method.Get);
            request.AddJsonBody(new { username = Util.userName, session_name = sessionName });
            var response = client.ExecutePost(request);
            JsonNode data = JsonNode.Parse(response.Content).Root;
            string res = "";
            // The first of status, message or detail found in the reply wins. If none of the three
            // is present, the call throws.
            if (data["status"] != null)
            {
                res = data["status"].ToString();

            }
            else if (data["message"] != null)
            {
                res = data["message"].ToString();

            }else
            {
                res = data["detail"].ToString();

            }
            return res;
        }

        public string sendFastAPIMessage(string message)
        {
            sessionName = Util.userName;
            using var client = new RestClient(fastApiUrl);
            var request = new RestRequest("user.chatbotresponse", Method.Get);
            
            // is_rag is sent as the fixed value 1 on every call.
            request.AddJsonBody(new { username = Util.userName, message = message, session_name = sessionName, is_rag = 1});
            string res = string.Empty;
            var response = client.ExecutePost(request);
            JsonNode data = JsonNode.Parse(response.Content).Root;
            // If the reply has a result key, its value is returned. Otherwise the whole body is
            // returned as raw text.
            if (data["result"] != null)
            {
                res = data["result"].ToString();

            }
            else
            {
                res = response.Content;

            }
            return res;
        }

    }
}
