// Part of the FlexiServer stand-in (see Program.cs): one WebSocket session of the page server.
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FlexiServer;

/// <summary>
/// One client connection: the page the user is on, the values the client has sent, and the one
/// reply to each text message (the client sends nothing more until it has a reply).
/// </summary>
[JsonObject(MemberSerialization.Fields)]
public class Session
{
    public static readonly (string Id, string Label)[] Menu =
    {
        ("MENU_FORM", "Field types"), ("MENU_TABLE", "Table"), ("MENU_DIALOGS", "Messages and dialogs"),
        ("MENU_FILES", "Downloads"), ("MENU_DEBUG", "Debugger"), ("LOGOUT", "Log out")
    };

    private static readonly string[] Colours = { "Red", "Green", "Blue", "Amber", "Black", "White" };
    private static readonly string[] Things = { "Bolt", "Crate", "Drum", "Gasket", "Pallet", "Valve" };
    private static readonly string[] InputTypes =
    {
        "txt", "txtReq", "readOnly", "pwtxt", "multitxt", "lov", "lovReq", "TextInput", "choice", "choiceReq", "chk", "rdo",
        "tglb", "dt", "dtReq", "time", "timeReq", "dtc", "dtReqc", "timec", "timeReqc"
    };
    private static readonly string[] Columns = { "Order", "Customer", "Qty", "Amount", "Status" };
    private static int sessions;
    // Sessions by access token, so that a reconnect (52) on a new socket goes on with its session.
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Session> ByToken = new System.Collections.Concurrent.ConcurrentDictionary<string, Session>();
    // Where they are kept while the stand-in is stopped, so that a reconnect after a restart goes on too.
    private static readonly string Stored = Path.Combine(Path.GetTempPath(), "FlexiServer-sessions.json");

    [JsonIgnore]
    private WebSocket socket;
    [JsonIgnore]
    private Session resumed;
    private readonly string company;
    private string id = "S" + Interlocked.Increment(ref sessions);
    private string token = Guid.NewGuid().ToString("N");
    private DateTime started = DateTime.Now;
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();
    private readonly List<string> attachments = new List<string>();
    private int seq;
    private int received;
    private string user = "";
    private string page = "SIGNON";
    private string cursor;
    private JObject shown;
    private string lovField = "";
    private string lovLabel = "";
    private string lovFilter = "";
    private string lovReturn = "FORM";
    private int lovPage = 1;
    private int cardPage = 1;
    private int tablePage = 1;
    private int sortColumn;
    private bool sortDescending;
    private int debugLine;
    private List<int> breakpoints = new List<int>();
    private List<string> variables = new List<string>();
    private List<string> expressions = new List<string>();
    private string level = "Site";
    private string levelValue = "Global";
    private readonly Dictionary<string, Dictionary<string, string>> saved = new Dictionary<string, Dictionary<string, string>>();
    private Dictionary<string, string> pending = new Dictionary<string, string>();
    private JObject barcodes = InitialBarcodes();
    private JObject barcodesBefore;
    private bool barcodeOpen;

    public Session(WebSocket socket, string company)
    {
        this.socket = socket;
        this.company = company;
        ByToken[token] = this;
    }

    public static void Load()
    {
        if (File.Exists(Stored))
        {
            List<Session> loaded = JsonConvert.DeserializeObject<List<Session>>(File.ReadAllText(Stored));
            ByToken.Clear();
            loaded.ForEach(session => ByToken[session.token] = session);
            sessions = loaded.Select(session => int.Parse(session.id.Substring(1))).DefaultIfEmpty().Max();
        }
    }

    public static void Store() => File.WriteAllText(Stored, JsonConvert.SerializeObject(ByToken.Values.Distinct().ToList()));

    public async Task Run()
    {
        Session session = this;
        await Send(Interface());
        byte[] buffer = new byte[65536];
        while (socket.State == WebSocketState.Open)
        {
            MemoryStream frame = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                frame.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);

            if (result.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
                return;
            }
            // Key bytes go past the client's busy gate: the client waits for no reply to them.
            if (result.MessageType == WebSocketMessageType.Binary)
            {
                continue;
            }
            session.received++;
            JObject reply = session.Answer(Encoding.UTF8.GetString(frame.ToArray()));
            if (reply == null)
            {
                ByToken.TryRemove(session.token, out _);
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Logged out", CancellationToken.None);
                return;
            }
            session = session.resumed ?? session;
            await Send(reply);
        }
    }

    private Task Send(JObject message)
    {
        return socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None);
    }

    private JObject Answer(string text)
    {
        JObject message;
        try
        {
            message = JObject.Parse(text);
        }
        catch (JsonException)
        {
            if (text.StartsWith("@{"))
            {
                return RawPersonalization(text);
            }
            if (text.Contains("PERSONALIZATION"))
            {
                return Validation();
            }
            // Raw text typed into the current field.
            values[cursor ?? ""] = text;
            return Interface("Received the text \"" + text + "\"");
        }
        JObject content = message["content"] as JObject ?? new JObject();
        switch ((string)message["action_type"])
        {
            case "INTERFACE": return OnInterface(content);
            case "PERSONALIZATION": return OnPersonalization(content);
            case "DEBUGGER": return OnDebugger(content);
            case "ATTACHMENT": return OnAttachment(message);
            default: return Interface();
        }
    }

    // ---------------------------------------------------------------- INTERFACE events

    private JObject OnInterface(JObject content)
    {
        string action = Str(content["action"]);
        string target = Str(content["target"]);
        string value = Str(content["value"]);
        string source = Str(content["source"]);
        switch (action)
        {
            case "15":
                if (target == "")
                {
                    // A scan goes to the field with the cursor, at first the page's first input field.
                    target = cursor ?? Inputs().FirstOrDefault() ?? "";
                }
                values[target] = value;
                cursor = Next(target);
                if (page == "SIGNON")
                {
                    return SignIn();
                }
                if (target == "TABLE_FILTER")
                {
                    tablePage = 1;
                }
                return Interface(Label(target) + " = \"" + ((string)Find(shown, target)?["type"] == "pwtxt" ? new string('*', value.Length) : value) + "\"");
            case "99":
                return target == "LOGOUT" ? null : OnPress(target, value, source);
            case "28":
                if (target == "")
                {
                    return Interface("No field to list values for", "BAD");
                }
                values[target] = value;
                if (page != "LOV")
                {
                    lovField = target;
                    lovLabel = Label(target);
                    lovReturn = page;
                }
                lovFilter = value;
                lovPage = 1;
                page = "LOV";
                return Interface();
            case "19":
            case "20":
                lovPage += action == "19" ? 1 : -1;
                return Interface();
            case "96":
            case "97":
                if (target == "FORM_CARD")
                {
                    cardPage += action == "97" ? 1 : -1;
                }
                else
                {
                    tablePage += action == "97" ? 1 : -1;
                }
                return Interface();
            case "105":
                string[] sort = (Str(content["sort_value"]) + ",ASC").Split(',');
                sortColumn = int.TryParse(sort[0], out int column) ? column : 0;
                sortDescending = sort[1] == "DESC";
                tablePage = 1;
                return Interface("Sorted by " + Columns[Math.Clamp(sortColumn, 0, Columns.Length - 1)] + (sortDescending ? " descending" : " ascending"));
            case "1":
                cursor = page == "LOV" ? lovField : null;
                page = page switch
                {
                    "LOV" => lovReturn,
                    "RESULT" => "FORM",
                    "SIGNON" => "SIGNON",
                    _ => user == "" ? "SIGNON" : "MENU"
                };
                return Interface();
            case "40":
                page = "ABOUT";
                return Interface();
            case "48":
                return Interface("Key " + target + " pressed on " + shown?["title"]);
            case "50":
                return OnOption(value, target);
            case "51":
                if (content["value"] == null)
                {
                    return Interface("Nothing entered", "BAD");
                }
                values["DLG_TEXT"] = value;
                return Interface("You entered \"" + value + "\"", "GOOD");
            case "52":
                // A reconnect: the known token's session goes on over this socket at its current page.
                if (!ByToken.TryGetValue(value, out Session known))
                {
                    return Interface("Unknown access token", "BAD");
                }
                if (known != this)
                {
                    known.socket = socket;
                    resumed = known;
                    ByToken.TryRemove(token, out _);
                }
                return known.Interface("Session " + known.id + " continued", "GOOD");
            case "54":
                // A card text box took the focus; INTERFACE replies that carry an action are not rendered.
                return new JObject { ["action_type"] = "INTERFACE", ["content"] = new JObject { ["proc_time"] = 0, ["action"] = "54" } };
            case "57":
            case "CLEAR":
                values[target] = "";
                cursor = target;
                return Interface(Label(target) + " cleared");
            case "33":
                pending = new Dictionary<string, string>(Saved());
                barcodeOpen = false;
                return Tree();
            default:
                return Interface("Action " + action + " is not known here", "BAD");
        }
    }

    private JObject OnPress(string target, string value, string source)
    {
        JObject node = Find(shown, target);
        string type = (string)node?["type"];
        if (type is "chk" or "rdo" or "tglb")
        {
            values[target] = type == "tglb" ? (!On(target)).ToString().ToLower() : value;
            if (type == "rdo" && value == "true")
            {
                foreach (JObject other in Nodes(shown).Where(n => (string)n["type"] == "rdo" && Id(n) != target))
                {
                    values[Id(other)] = "false";
                }
            }
            cursor = target;
            return Interface(Label(target) + " is " + (On(target) ? "on" : "off"));
        }
        // Up, Down and Tab move the cursor, and the field left keeps its text.
        if (node != null && InputTypes.Contains(type))
        {
            Keep(source, value);
            cursor = target;
            return Interface();
        }

        if (page == "LOV")
        {
            values[lovField] = target;
            page = lovReturn;
            cursor = Next(lovField);
            return Interface(lovLabel + " = " + target, "GOOD");
        }
        if (target.EndsWith("_MENU"))
        {
            page = "MENU";
            return Interface();
        }
        if (target.StartsWith("MENU_"))
        {
            if (!Menu.Any(entry => entry.Id == target))
            {
                return Interface("No menu entry " + target, "BAD");
            }
            page = target.Substring(5);
            cursor = null;
            return Interface();
        }
        if (target.StartsWith("CARD_"))
        {
            values["FORM_CARD"] = target.Substring(5);
            return Interface("Card " + target.Substring(5) + " picked", "GOOD");
        }
        if (target.StartsWith("ORDER_"))
        {
            values["ORDERS"] = target.Substring(6);
            JObject row = Find(shown, target);
            return Interface("Order " + target.Substring(6) + " of " + row?["properties"]?["options"]?["Customer"] + " picked, cell \"" + value + "\"", "GOOD");
        }
        if (target.EndsWith("_COLUMN"))
        {
            return Interface("Select all in " + target.Substring(0, target.Length - 7) + " with \"" + value + "\"");
        }
        // A button press carries the text of the field the cursor was in.
        Keep(source, value);
        switch (target)
        {
            case "LOGIN.SIGNIN":
                return SignIn();
            case "FORM_SUBMIT":
                page = "RESULT";
                return Interface("Form received", "GOOD");
            case "RESULT_FORM":
                page = "FORM";
                return Interface();
            case "DLG_MESSAGE":
                string text = ValueOf("DLG_TEXT");
                return new JObject
                {
                    ["action_type"] = "MESSAGE",
                    ["content"] = new JObject
                    {
                        ["proc_time"] = 0,
                        ["type"] = "message",
                        ["content"] = new JObject { ["title"] = "Message for " + user, ["content"] = "You typed \"" + text + "\" (" + text.Length + " characters)." }
                    }
                };
            case "DLG_OPTIONS":
                return Dialog("dialog", "Change the text", "What shall happen to \"" + ValueOf("DLG_TEXT") + "\"?", "UPPER CASE", "lower case", "Reversed");
            case "DLG_INPUT":
                return Dialog("input", "New text", "Enter a new text for \"" + Label("DLG_TEXT") + "\"");
            case "FILE_ONE":
                return new JObject
                {
                    ["action_type"] = "DOWNLOAD_FILE",
                    ["content"] = new JObject
                    {
                        ["proc_time"] = 0, ["filename"] = ValueOf("FILE_NAME", "values") + ".txt", ["extension"] = ".txt",
                        ["base64"] = Base64(Report())
                    }
                };
            case "FILE_MANY":
                string name = ValueOf("FILE_NAME", "values");
                JArray files = new JArray(
                    new JObject { ["filename"] = name + "-values.csv", ["base64"] = Base64("field,value\n" + string.Concat(Shared().Select(pair => pair.Key + "," + pair.Value + "\n"))) },
                    new JObject { ["filename"] = name + "-attachments.txt", ["base64"] = Base64(string.Join("\n", attachments)) },
                    new JObject { ["filename"] = name + "-session.txt", ["base64"] = Base64(Report()) });
                return new JObject { ["action_type"] = "DOWNLOAD_MULTIPLE", ["content"] = new JObject { ["proc_time"] = 0, ["files"] = files } };
            case "DBG_START":
                debugLine = 1;
                breakpoints = int.TryParse(ValueOf("DBG_BREAK"), out int line) ? new List<int> { line } : new List<int>();
                variables = Script().Select(l => l.Split(' ')[0]).Distinct().ToList();
                expressions = new List<string> { "sum * 2" };
                return Debugger();
            default:
                return Interface("Nothing is bound to " + target, "BAD");
        }
    }

    private JObject SignIn()
    {
        if (ValueOf("LOGIN.USERNAME") == "")
        {
            cursor = "LOGIN.USERNAME";
            return Interface("Enter your user name", "BAD");
        }
        if (ValueOf("LOGIN.PASSWORD") == "")
        {
            cursor = "LOGIN.PASSWORD";
            return Interface("Enter the password of " + ValueOf("LOGIN.USERNAME"));
        }
        user = ValueOf("LOGIN.USERNAME");
        values.Remove("LOGIN.PASSWORD");
        page = "MENU";
        cursor = null;
        return Interface("Welcome " + user + (company == "" ? "" : ", signed on to " + company), "GOOD");
    }

    private JObject OnOption(string option, string title)
    {
        string text = ValueOf("DLG_TEXT");
        (string label, string result) = option switch
        {
            "1" => ("UPPER CASE", text.ToUpper()),
            "2" => ("lower case", text.ToLower()),
            _ => ("Reversed", new string(text.Reverse().ToArray()))
        };
        values["DLG_TEXT"] = result;
        return Interface("Option " + option + " (" + label + ") of \"" + title + "\": the text is now \"" + result + "\"", "GOOD");
    }

    private JObject OnAttachment(JObject message)
    {
        List<JToken> files = message["contents"] is JArray list ? list.ToList() : new List<JToken> { message["content"] };
        string target = Str(message["target"] ?? message["content"]?["target"]);
        List<string> names = files.Select(file => file["file_name"] + " (" + Convert.FromBase64String(Str(file["value"])).Length + " bytes)").ToList();
        attachments.AddRange(names.Select(name => target + ": " + name));
        values[target] = string.Join(", ", names);
        return Interface("Received " + values[target], "GOOD");
    }

    // ---------------------------------------------------------------- debugger

    private List<string> Script()
    {
        return new List<string>
        {
            "a = " + (long.TryParse(ValueOf("DBG_A"), out long a) ? a : 2), "b = " + (long.TryParse(ValueOf("DBG_B"), out long b) ? b : 3),
            "sum = a + b", "product = a * b", "result = product - sum", "result = result * 2"
        };
    }

    private Dictionary<string, long> RunScript(int lines)
    {
        Dictionary<string, long> names = new Dictionary<string, long>();
        foreach (string line in Script().Take(lines))
        {
            names[line.Split(' ')[0]] = Evaluate(line.Substring(line.IndexOf('=') + 1), names);
        }
        return names;
    }

    private static long Evaluate(string expression, Dictionary<string, long> names)
    {
        string[] tokens = expression.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        long Operand(string token) => long.TryParse(token, out long number) ? number : names[token];
        long result = Operand(tokens[0]);
        for (int i = 1; i + 1 < tokens.Length; i += 2)
        {
            long right = Operand(tokens[i + 1]);
            result = tokens[i] switch { "+" => result + right, "-" => result - right, "*" => result * right, _ => result / right };
        }
        return result;
    }

    private JObject OnDebugger(JObject content)
    {
        breakpoints = (content["breakpoints"] as JArray ?? new JArray()).Select(b => (int)b).ToList();
        variables = (content["variables"] as JArray ?? new JArray()).Select(Str).ToList();
        expressions = (content["expressions"] as JArray ?? new JArray()).Select(Str).ToList();
        int lines = Script().Count;
        int stopped = 0;
        switch (Str(content["action"]))
        {
            case "1":
                debugLine++;
                break;
            case "2":
                debugLine = breakpoints.Where(b => b > debugLine).DefaultIfEmpty(lines + 1).Min();
                break;
            default:
                stopped = debugLine;
                debugLine = lines + 1;
                break;
        }
        if (debugLine > lines)
        {
            page = "DEBUG";
            Dictionary<string, long> names = RunScript(stopped > 0 ? stopped - 1 : lines);
            return Interface((stopped > 0 ? "Script stopped at line " + stopped : "Script ended") + ": " +
                (names.Count == 0 ? "nothing assigned yet" : string.Join(", ", names.Select(pair => pair.Key + " = " + pair.Value))), "GOOD");
        }
        return Debugger();
    }

    private JObject Debugger()
    {
        Dictionary<string, long> names = RunScript(debugLine - 1);
        JObject locals = new JObject();
        foreach (KeyValuePair<string, long> pair in names)
        {
            locals[pair.Key] = pair.Value;
        }
        List<string> evaluations = expressions.Select(expression =>
        {
            try
            {
                return expression + " = " + Evaluate(expression, names);
            }
            catch (Exception e) when (e is KeyNotFoundException or IndexOutOfRangeException or DivideByZeroException)
            {
                return expression + ": cannot be evaluated at line " + debugLine;
            }
        }).ToList();
        return new JObject
        {
            ["action_type"] = "DEBUGGER",
            ["options"] = new JArray("Step", "Continue", "Stop"),
            ["content"] = new JObject
            {
                ["proc_time"] = 0, ["trigger"] = "DBG_START pressed by " + user, ["lines"] = new JArray(Script()),
                ["breakpoints"] = new JArray(breakpoints.Select(b => b.ToString())), ["current_line"] = debugLine,
                ["variables"] = new JArray(variables), ["local_variables"] = locals,
                ["expressions"] = new JArray(expressions), ["evaluations"] = new JArray(evaluations)
            }
        };
    }

    // ---------------------------------------------------------------- personalization

    private string Key => page + "|" + level + "|" + levelValue;

    /// <summary>The saved personalization of a page at the current level and value.</summary>
    private Dictionary<string, string> Saved(string name = null)
    {
        string key = name == null ? Key : name + "|" + level + "|" + levelValue;
        if (!saved.TryGetValue(key, out Dictionary<string, string> properties))
        {
            saved[key] = properties = new Dictionary<string, string>();
        }
        return properties;
    }

    private JObject OnPersonalization(JObject message)
    {
        string action = Str(message["action"]);
        JObject content = message["content"] as JObject ?? new JObject();
        string name = Str(content["name"]);
        string position = Str(content["position"]);
        string property = Str(content["property_name"]);
        // The barcode form sends the barcode tree's properties and the actions only it has, the page
        // form (with its LOV, DFF and move windows) those only it has; the form that spoke last is
        // the one Default and Cancel come from.
        if (action is "6" or "7")
        {
            barcodeOpen = Find(barcodes, property) != null || Find(InitialBarcodes(), property) != null;
        }
        barcodeOpen &= action is not ("1" or "2" or "8" or "9" or "10" or "11");
        barcodeOpen |= action is "13" or "14" or "15" or "16" or "17" or "18" or "19";
        if (barcodeOpen)
        {
            switch (action)
            {
                case "6":
                    SetBarcode(property, Str(content["value"]));
                    return Validation();
                case "7":
                    // The barcode form sends no 6 after a revert, so the default is written back here.
                    JObject original = Find(InitialBarcodes(), property);
                    if (original != null)
                    {
                        SetBarcode(property, Value(original));
                    }
                    return original == null ? Status("E", "No default for " + property, null) : Status("S", null, Value(original));
                case "4":
                    barcodes = InitialBarcodes();
                    return BarcodeTree();
                case "5":
                    barcodes = barcodesBefore ?? barcodes;
                    barcodeOpen = false;
                    return Validation();
                case "13":
                    Place((JArray)barcodes["children"], BarcodeType(Sanitize(name), Str(content["type"]), ""), position);
                    return BarcodeTree();
                case "16":
                    // After a reload the parent is the selected row's path, such as GS1^Description.
                    string parentId = Str(content["parent"]).Split('^')[0];
                    JObject parent = Find(barcodes, parentId);
                    if (parent != null)
                    {
                        Place((JArray)parent["children"], BarcodeComponent(parentId + "." + Sanitize(name), "", false, Str(content["type"])), position);
                    }
                    return BarcodeTree();
                case "14":
                case "17":
                    JObject moved = Find(barcodes, name);
                    if (moved?.Parent is JArray siblings)
                    {
                        Place(siblings, moved, position);
                    }
                    return BarcodeTree();
                case "15":
                case "18":
                    Find(barcodes, name)?.Remove();
                    return BarcodeTree();
                case "19":
                    return BarcodeFields();
            }
        }
        switch (action)
        {
            case "1":
                level = Str(content["level"]);
                levelValue = Str(content["value"]);
                pending = new Dictionary<string, string>(Saved());
                return Tree();
            case "2":
                return Lov(Str(content["level"]), Str(content["value"]));
            case "6":
                pending[property] = Str(content["value"]);
                return Validation();
            case "7":
                JObject layout = Build(page);
                string id = property.Split('^')[0];
                string original = property == "PAGE^Title" ? (string)layout["title"] : property == "PAGE^Subtitle" ? (string)layout["content"] :
                    property.EndsWith("^Prompt") ? (string)Find(layout, id)?["properties"]?["label"] :
                    property.EndsWith("^Rendered") ? "Yes" : property.EndsWith("^Default Value") ? "" : null;
                return original == null ? Status("E", "No default for " + property, null) : Status("S", null, original);
            case "3":
                // Either form's Save: the barcode edits are already in the tree.
                barcodeOpen = false;
                saved[Key] = new Dictionary<string, string>(pending);
                return Interface("Personalization saved for " + level + " " + levelValue, "GOOD");
            case "4":
                Saved().Clear();
                return Interface("Personalization reset for " + level + " " + levelValue, "GOOD");
            case "5":
                return Interface("Personalization cancelled");
            case "8":
                string newId = Sanitize(name).ToUpper();
                pending[newId + "^New"] = Str(content["type"]);
                pending[newId + "^Prompt"] = name;
                pending[newId + "^Position"] = position;
                return Tree();
            case "9":
            case "11":
                string field = Nodes(Apply(Build(page), pending, false)).Select(Id).FirstOrDefault(i => Sanitize(i) == Sanitize(name.Split('^')[0])) ?? name;
                if (action == "11")
                {
                    pending[field + "^Position"] = position;
                }
                else if (pending.ContainsKey(field + "^New"))
                {
                    pending = pending.Where(pair => !pair.Key.StartsWith(field + "^")).ToDictionary(pair => pair.Key, pair => pair.Value);
                }
                else
                {
                    pending[field + "^Rendered"] = "No";
                }
                return Tree();
            case "10":
                JObject form = new JObject
                {
                    ["fields"] = new JArray(
                        new JObject { ["name"] = "name", ["prompt"] = "Name", ["type"] = "textfield" },
                        new JObject { ["name"] = "type", ["prompt"] = "Type", ["type"] = "combo", ["options"] = new JArray("Text", "LOV", "Date") },
                        new JObject { ["name"] = "position", ["prompt"] = "Position", ["type"] = "textfield" }),
                    ["valid_names"] = new JArray(Nodes(Apply(Build(page), pending, true)).Select(Id))
                };
                return Personalization(new JObject { ["action"] = "10", ["content"] = form });
            case "12":
                barcodeOpen = true;
                barcodesBefore = (JObject)barcodes.DeepClone();
                return BarcodeTree();
            case "99":
                return Tree();
            default:
                return Validation();
        }
    }

    /// <summary>The personalization page: Level, Value and Title; the page settings; one group per field.</summary>
    private JObject Tree()
    {
        JObject current = Apply(Build(page), pending, false);
        JArray children = new JArray(
            new JObject
            {
                ["children"] = new JArray(
                    Row("LEVEL", "Level", level, Options("Site", "Site", "Responsibility", "Responsibility", "Organization", "Organization", "User", "User")),
                    Row("LEVEL_VALUE", "Value", levelValue))
            },
            new JObject
            {
                // PersonalizationForm looks the Title row up first among the page settings.
                ["children"] = new JArray(
                    Row("PAGE^Title", "Title", (string)current["title"]),
                    Row("PAGE^Enabled", "Enabled", pending.GetValueOrDefault("PAGE^Enabled", "Yes"), Options("Yes", "Yes", "No", "No")),
                    Row("PAGE^Subtitle", "Subtitle", (string)current["content"] ?? ""))
            });
        foreach (JObject node in Nodes(current))
        {
            string field = Id(node);
            string group = pending.ContainsKey(field + "^New") ? "*" + field : field;
            JArray rows = new JArray(
                Row(group + "^Prompt", "Prompt", (string)node["properties"]["label"] ?? ""),
                Row(group + "^Rendered", "Rendered", pending.GetValueOrDefault(field + "^Rendered", "Yes"), Options("Yes", "Yes", "No", "No")),
                Row(group + "^Default Value", "Default Value", pending.GetValueOrDefault(field + "^Default Value", "")));
            if (group.StartsWith("*"))
            {
                rows.Add(new JObject { ["type"] = "button", ["properties"] = new JObject { ["id"] = group + "^Delete", ["label"] = "Delete" } });
            }
            children.Add(new JObject { ["children"] = rows });
        }
        children.Add(new JObject { ["children"] = new JArray() });
        return Personalization(new JObject { ["content"] = new JObject { ["type"] = "Page", ["title"] = current["title"], ["children"] = children } });
    }

    private JObject Row(string id, string label, string value, JObject options = null)
    {
        JObject properties = new JObject { ["id"] = id, ["label"] = label, ["type"] = "text", ["value"] = value, ["is_changed"] = pending.ContainsKey(id.TrimStart('*')) };
        if (options != null)
        {
            properties["options"] = options;
        }
        return new JObject { ["type"] = "text", ["properties"] = properties };
    }

    /// <summary>Changes a page's layout as the personalization properties say.</summary>
    private JObject Apply(JObject content, Dictionary<string, string> properties, bool hide)
    {
        if (properties.TryGetValue("PAGE^Title", out string title))
        {
            content["title"] = title;
        }
        if (properties.TryGetValue("PAGE^Subtitle", out string subtitle))
        {
            content["content"] = subtitle;
        }
        foreach (string key in properties.Keys.Where(k => k.EndsWith("^New")))
        {
            string field = key[..^4];
            string type = properties[key] == "LOV" ? "lov" : properties[key] == "Date" ? "dt" : "txt";
            ((JArray)content["children"]).Add(Field(type, field, properties.GetValueOrDefault(field + "^Prompt", field), ValueOf(field)));
        }
        foreach (string key in properties.Keys.Where(k => k.EndsWith("^Position")))
        {
            JObject node = Find(content, key[..^9]);
            string[] place = properties[key].Trim().Split(' ', 2);
            JObject target = Nodes(content).FirstOrDefault(n => Sanitize(Id(n)) == Sanitize(place[^1]));
            if (node != null && target != null && node != target)
            {
                node.Remove();
                if (place[0] == "Before")
                {
                    target.AddBeforeSelf(node);
                }
                else
                {
                    target.AddAfterSelf(node);
                }
            }
        }
        foreach (JObject node in Nodes(content).ToList())
        {
            string field = Id(node);
            if (properties.TryGetValue(field + "^Prompt", out string prompt))
            {
                node["properties"]["label"] = prompt;
            }
            if (properties.TryGetValue(field + "^Default Value", out string value) && !values.ContainsKey(field))
            {
                node["properties"]["value"] = value;
            }
            if (hide && properties.GetValueOrDefault(field + "^Rendered") == "No")
            {
                node.Remove();
            }
        }
        return content;
    }

    private JObject Lov(string lovLevel, string value)
    {
        List<string[]> rows = Enumerable.Range(1, 5).Select(i => new[] { lovLevel[..Math.Min(3, lovLevel.Length)].ToUpper() + i, lovLevel + " " + i }).ToList();
        if (lovLevel == "User" && user != "")
        {
            rows.Insert(0, new[] { "USER0", user });
        }
        List<string[]> matching = rows.Where(row => row[1].Contains(value, StringComparison.OrdinalIgnoreCase)).ToList();
        JObject reply = Tree();
        reply["content"]["action"] = "2";
        reply["content"]["column_name"] = new JArray("ID", "Name");
        reply["content"]["row_value"] = new JArray((matching.Count > 0 ? matching : rows).Select(row => new JArray(row)));
        return reply;
    }

    private JObject RawPersonalization(string text)
    {
        // @{TAG,level,value,id<US>value<RS>id<US>value...}
        string[] head = text.Substring(2).TrimEnd('}').Split(',', 4);
        foreach (string pair in (head.Length > 3 ? head[3] : "").Split('\u001E', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = pair.Split('\u001F');
            if (Find(barcodes, parts[0]) != null)
            {
                SetBarcode(parts[0], parts.Length > 1 ? parts[1] : "");
            }
            else
            {
                pending[parts[0]] = parts.Length > 1 ? parts[1] : "";
            }
        }
        return Validation();
    }

    private void SetBarcode(string property, string value)
    {
        JObject node = Find(barcodes, property);
        if (node != null)
        {
            node["properties"][(string)node["type"] == "propertycheckbox" ? "checked" : "value"] = (string)node["type"] == "propertycheckbox" ? value.ToLower() == "true" : value;
        }
    }

    private JObject BarcodeTree()
    {
        return Personalization(new JObject { ["content"] = new JObject { ["type"] = "Barcode", ["children"] = barcodes["children"].DeepClone() } });
    }

    private JObject BarcodeFields()
    {
        JObject form = new JObject
        {
            ["fields"] = new JArray(
                new JObject { ["name"] = "name", ["prompt"] = "Name", ["type"] = "textfield" },
                new JObject { ["name"] = "type", ["prompt"] = "Type", ["type"] = "combo", ["options"] = new JArray("Fixed Length", "Variable Length") },
                new JObject { ["name"] = "position", ["prompt"] = "Position", ["type"] = "textfield" },
                new JObject { ["name"] = "parent", ["prompt"] = "Parent", ["type"] = "textfield" }),
            ["barcode_ref"] = new JArray(barcodes["children"].Select(type => new JObject
            {
                ["name"] = Id(type),
                ["valid_reference"] = new JArray(type["children"].Where(child => child["properties"]["label"] == null).Select(child => Id(child)))
            }))
        };
        return Personalization(new JObject { ["action"] = "19", ["content"] = form });
    }

    private static JObject InitialBarcodes()
    {
        return new JObject
        {
            ["children"] = new JArray(
                BarcodeType("GS1", "GS1 application identifiers", "]C1", ("GTIN", "14", true), ("LOT", "20", false), ("EXPIRY", "6", false)),
                BarcodeType("CODE128", "Item label", "]C0", ("ITEM", "12", true)))
        };
    }

    private static JObject BarcodeType(string id, string description, string prefix, params (string Name, string Length, bool Required)[] components)
    {
        JArray children = new JArray(Plain(id + "^Description", "Description", description), Plain(id + "^Prefix", "Prefix", prefix), Plain(id + "^Enabled", "Enabled", "Y"));
        foreach ((string name, string length, bool required) in components)
        {
            children.Add(BarcodeComponent(id + "." + name, length, required, name));
        }
        return new JObject { ["type"] = "group", ["properties"] = new JObject { ["id"] = id }, ["children"] = children };
    }

    private static JObject BarcodeComponent(string id, string length, bool required, string description)
    {
        JObject check = new JObject { ["type"] = "propertycheckbox", ["properties"] = new JObject { ["id"] = id + "^Required", ["label"] = "Required", ["checked"] = required } };
        return new JObject
        {
            ["type"] = "group", ["properties"] = new JObject { ["id"] = id },
            ["children"] = new JArray(Plain(id + "^Length", "Length", length), check, Plain(id + "^Description", "Description", description))
        };
    }

    private static JObject Plain(string id, string label, string value)
    {
        return new JObject { ["type"] = "text", ["properties"] = new JObject { ["id"] = id, ["label"] = label, ["type"] = "text", ["value"] = value } };
    }

    private static void Place(JArray list, JObject node, string position)
    {
        string[] place = position.Trim().Split(' ', 2);
        JObject target = list.OfType<JObject>().FirstOrDefault(o => Id(o) == place[^1]);
        if (node.Parent != null && target != null && target != node)
        {
            node.Remove();
        }
        if (target == null || target == node)
        {
            if (node.Parent == null)
            {
                list.Add(node);
            }
        }
        else if (place[0] == "Before")
        {
            target.AddBeforeSelf(node);
        }
        else
        {
            target.AddAfterSelf(node);
        }
    }

    private static JObject Validation()
    {
        return Personalization(new JObject { ["type"] = "validation" });
    }

    private static JObject Status(string status, string message, string value)
    {
        JObject content = new JObject { ["return_status"] = status };
        if (status == "S")
        {
            content["action"] = "7";
            content["value"] = value;
        }
        else
        {
            content["return_message"] = message;
        }
        return Personalization(content);
    }

    private static JObject Personalization(JObject content)
    {
        content["proc_time"] = 0;
        return new JObject { ["action_type"] = "PERSONALIZATION", ["content"] = content };
    }

    // ---------------------------------------------------------------- pages

    private JObject Interface(string message = "", string status = "NEUTRAL")
    {
        JObject content = new JObject
        {
            ["proc_time"] = 0, ["session_id"] = id, ["seq"] = (++seq).ToString(), ["access_token"] = token, ["module"] = "FlexiServer",
            ["instance_name"] = "", ["cloud_name"] = "", ["type"] = page == "MENU" ? "menu" : page == "LOV" ? "lov" : "",
            ["message"] = message, ["return_status"] = status, ["value"] = cursor ?? ""
        };
        if (page == "LOV")
        {
            List<string[]> rows = Entries().Where(e => e.Any(cell => cell.Contains(lovFilter, StringComparison.OrdinalIgnoreCase))).ToList();
            int pages = Math.Max(1, (rows.Count + 7) / 8);
            lovPage = Math.Clamp(lovPage, 1, pages);
            content["column_name"] = new JArray("Code", "Description");
            content["row_value"] = new JArray(rows.Skip((lovPage - 1) * 8).Take(8).Select(row => new JArray(row)));
            shown = Page("Select " + lovLabel, "Page " + lovPage + " of " + pages + ", " + rows.Count + " entries match \"" + lovFilter + "\"");
        }
        else
        {
            shown = Apply(Build(page), Saved(), true);
        }
        content["content"] = shown;
        return new JObject { ["action_type"] = "INTERFACE", ["content"] = content };
    }

    private JObject Dialog(string type, string title, string text, params string[] options)
    {
        JObject reply = Interface();
        reply["content"]["type"] = type;
        reply["content"]["content"] = Page(title, text, options.Select(option => Field("btn", null, option)).ToArray());
        return reply;
    }

    /// <summary>The layout of a page, filled with the values the client has sent.</summary>
    private JObject Build(string name)
    {
        switch (name)
        {
            case "SIGNON":
                return Page("Sign On", "Company: " + (company == "" ? "(none)" : company),
                    Text("txt", "LOGIN.USERNAME", "User name"), Field("pwtxt", "LOGIN.PASSWORD", "Password", ""), Field("btnlgn", "LOGIN.SIGNIN", "Sign In"));
            case "LOV":
                return Page("Select " + lovLabel, "");
            case "MENU":
                return Page("Choose Menu", user + " at " + (company == "" ? "no company" : company), Menu.Select(entry => Field("pmt", entry.Id, entry.Label)).ToArray());
            case "FORM":
                return FormPage();
            case "RESULT":
                List<JObject> inputs = Nodes(Apply(FormPage(), Saved("FORM"), true)).Where(n => InputTypes.Contains((string)n["type"])).ToList();
                List<JObject> shownValues = inputs.Select(n => Field("readOnly", "RESULT_" + Id(n), (string)n["properties"]["label"],
                    (string)n["type"] is "chk" or "rdo" or "tglb" ? (On(Id(n)) ? "checked" : "not checked") : Str(n["properties"]["value"]) is "" ? "(empty)" : Str(n["properties"]["value"]))).ToList();
                shownValues.AddRange(attachments.Select(a => Field("pmt", null, "Attachment " + a)));
                shownValues.Add(Chart("bar", "RESULT_BAR", inputs));
                shownValues.Add(Field("btn", "RESULT_FORM", "Back to the form"));
                shownValues.Add(Field("btn", "RESULT_MENU", "Menu"));
                return Page("Submitted values", inputs.Count(n => Str(n["properties"]["value"]) != "" || On(Id(n))) + " of " + inputs.Count + " fields filled", shownValues.ToArray());
            case "TABLE":
                return TablePage();
            case "DIALOGS":
                return Page("Messages and dialogs", "The dialogs work on this text", Text("txt", "DLG_TEXT", "Text for the dialogs"),
                    Field("btn", "DLG_MESSAGE", "Show a message"), Field("btn", "DLG_OPTIONS", "Show an option dialog"), Field("btn", "DLG_INPUT", "Ask for a text"),
                    Field("btn", "DLG_MENU", "Back to menu"));
            case "FILES":
                return Page("Downloads", Shared().Count() + " values and " + attachments.Count + " attachments to download",
                    Field("txt", "FILE_NAME", "File name", ValueOf("FILE_NAME", "values")), Field("btn", "FILE_ONE", "Download one file"),
                    Field("btn", "FILE_MANY", "Download several files"), Field("btn", "FILE_MENU", "Back to menu"));
            case "DEBUG":
                return Page("Debugger", "The script adds and multiplies a and b",
                    Field("txt", "DBG_A", "a", ValueOf("DBG_A", "2")), Field("txt", "DBG_B", "b", ValueOf("DBG_B", "3")), Text("txt", "DBG_BREAK", "Breakpoint line"),
                    Field("btn", "DBG_START", "Start the debugger"), Field("btn", "DBG_MENU", "Back to menu"));
            default:
                return Page("About", "FlexiServer stand-in",
                    Field("pmt", null, "Session " + id + " of " + (user == "" ? "nobody" : user) + " at " + (company == "" ? "no company" : company)),
                    Field("pmt", null, "Connected at " + started.ToString("HH:mm:ss") + ", " + received + " messages received"),
                    Field("btn", "ABOUT_MENU", "Back to menu"));
        }
    }

    private JObject FormPage()
    {
        List<string[]> entries = Entries();
        int cardPages = (entries.Count + 2) / 3;
        cardPage = Math.Clamp(cardPage, 1, cardPages);
        long.TryParse(ValueOf("FORM_QTY"), out long quantity);
        long.TryParse(ValueOf("FORM_PRICE"), out long price);
        List<JObject> texts = new[] { "FORM_TXT", "FORM_TXTREQ", "FORM_MULTITXT", "FORM_TEXTINPUT", "FORM_LOV", "FORM_LOVREQ", "FORM_QTY", "FORM_PRICE" }
            .Select(field => Field("txt", field, field)).ToList();
        return Page("Field types", "Enter or Tab sends a field; Submit shows what the server received",
            Field("pmt", "FORM_INFO", "Fields of " + user),
            Field("fds", "FORM_TEXTS", "Text fields",
                Text("txt", "FORM_TXT", "Text"), Text("txtReq", "FORM_TXTREQ", "Required text"), Field("readOnly", "FORM_READONLY", "Read only", user),
                Text("pwtxt", "FORM_PWTXT", "Password"), Text("multitxt", "FORM_MULTITXT", "Several lines"), Text("TextInput", "FORM_TEXTINPUT", "Text input"),
                Text("lov", "FORM_LOV", "Item (list of values)"), Text("lovReq", "FORM_LOVREQ", "Required item")),
            Field("block", "FORM_CHOICES", null,
                Field("choice", "FORM_CHOICE", "Choice", ValueOf("FORM_CHOICE", "A"), null, Options("A", "Alpha", "B", "Beta", "C", "Gamma")),
                Field("choiceReq", "FORM_CHOICEREQ", "Required choice", ValueOf("FORM_CHOICEREQ", "M"), null, Options("S", "Small", "M", "Medium", "L", "Large")),
                Field("chk", "FORM_CHK", "Check box", null, On("FORM_CHK")), Field("rdo", "FORM_RDO1", "Radio one", null, On("FORM_RDO1")),
                Field("rdo", "FORM_RDO2", "Radio two", null, On("FORM_RDO2")), Field("tglb", "FORM_TGLB", "Toggle", null, On("FORM_TGLB"))),
            Field("div", "FORM_DATES", null,
                Text("dt", "FORM_DT", "Date"), Text("dtReq", "FORM_DTREQ", "Required date"), Text("time", "FORM_TIME", "Time"),
                Text("timeReq", "FORM_TIMEREQ", "Required time"), Text("dtc", "FORM_DTC", "Date (custom)"), Text("dtReqc", "FORM_DTREQC", "Required date (custom)"),
                Text("timec", "FORM_TIMEC", "Time (custom)"), Text("timeReqc", "FORM_TIMEREQC", "Required time (custom)")),
            Field("gridt", "FORM_GRIDT", null,
                new JObject { ["children"] = new JArray(Field("pmt", null, "Quantity"), Text("txt", "FORM_QTY", "Qty")) },
                new JObject { ["children"] = new JArray(Field("pmt", null, "Price"), Text("txt", "FORM_PRICE", "Price")) }),
            Field("cPmt", "FORM_TOTAL", "Quantity x price = " + quantity * price),
            Field("bLine", null, ""),
            Field("lstc", "FORM_LIST", null, values.Where(pair => pair.Key.StartsWith("FORM_") && pair.Value != "").Select(pair => Field("pmt", null, pair.Key + ": " + pair.Value)).ToArray()),
            Field("picImg", "FORM_PIC", null, Picture(user + ValueOf("FORM_TXT"))),
            Field("card", "FORM_CARD", "Card " + cardPage + " of " + cardPages, entries.Skip((cardPage - 1) * 3).Take(3)
                .Select(e => new JObject
                {
                    ["type"] = "row", ["properties"] = new JObject { ["id"] = "CARD_" + e[0], ["options"] = Options("Code", e[0], "Description", e[1]) },
                    ["children"] = new JArray(Field("pmt", null, e[0], e[1]), Field("txt", "CARDQTY_" + e[0], "Quantity", ValueOf("CARDQTY_" + e[0])))
                }).ToArray()),
            Chart("bar", "FORM_BAR", texts), Chart("pie", "FORM_PIE", texts), Chart("line", "FORM_LINE", texts),
            Field("btn", "FORM_SUBMIT", "Submit"), Field("Signature", "FORM_SIGN", "Sign"), Field("Document", "FORM_DOC", "Attach files", null, true),
            Field("btnlgn", "FORM_MENU", "Back to menu"));
    }

    private JObject TablePage()
    {
        string filter = ValueOf("TABLE_FILTER");
        List<string[]> orders = Enumerable.Range(1, 23).Select(i => new[]
        {
            (1000 + i).ToString(), Colours[i % Colours.Length] + " " + Things[i * 5 % Things.Length], (i * 7 % 13 + 1).ToString(), ((i * 7 % 13 + 1) * (5 + i * 11 % 40)).ToString(),
            i % 5 == 0 ? "Closed" : "Open"
        }).Where(row => row.Any(cell => cell.Contains(filter, StringComparison.OrdinalIgnoreCase))).ToList();
        int column = Math.Clamp(sortColumn, 0, Columns.Length - 1);
        Func<string[], object> key = row => long.TryParse(row[column], out long number) ? number.ToString("D12") : row[column];
        orders = (sortDescending ? orders.OrderByDescending(key) : orders.OrderBy(key)).ToList();
        int pages = Math.Max(1, (orders.Count + 4) / 5);
        tablePage = Math.Clamp(tablePage, 1, pages);
        JObject grid = Field("datagrid", "ORDERS", "Orders", tablePage + "," + pages, null, null, orders.Skip((tablePage - 1) * 5).Take(5).Select(row =>
        {
            JObject properties = new JObject { ["id"] = "ORDER_" + row[0], ["_isSelectable"] = row[4] == "Open", ["options"] = new JObject() };
            for (int i = 0; i < Columns.Length; i++)
            {
                properties["options"][Columns[i]] = row[i];
            }
            if (long.Parse(row[3]) > 300)
            {
                properties["_colors"] = new JArray("white", "white", "255,200,200", "white");
            }
            return new JObject { ["type"] = "row", ["properties"] = properties };
        }).ToArray());
        grid["properties"]["sort_column"] = column.ToString();
        grid["properties"]["sort_order"] = sortDescending ? "DESC" : "ASC";
        return Page("Orders", orders.Count + " orders, by " + Columns[column] + (sortDescending ? " descending" : " ascending") +
            (values.ContainsKey("ORDERS") ? ", order " + ValueOf("ORDERS") + " picked" : ""),
            Text("txt", "TABLE_FILTER", "Filter"), grid, Field("btn", "TABLE_MENU", "Back to menu"));
    }

    private JObject Chart(string type, string id, List<JObject> fields)
    {
        int total = 0;
        return Field(type, id, null, null, null, null, fields.Select(n =>
        {
            total += ValueOf(Id(n)).Length;
            return new JObject
            {
                ["type"] = "row",
                ["properties"] = new JObject { ["options"] = Options("Field", Id(n), "Characters", (type == "line" ? total : ValueOf(Id(n)).Length).ToString()) }
            };
        }).ToArray());
    }

    /// <summary>A 48 x 16 bitmap in three stripes whose colours come from the text.</summary>
    private static string Picture(string text)
    {
        byte[] hash = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text));
        MemoryStream bitmap = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(bitmap);
        writer.Write((byte)'B');
        writer.Write((byte)'M');
        foreach (int number in new[] { 54 + 48 * 16 * 3, 0, 54, 40, 48, 16 })
        {
            writer.Write(number);
        }
        writer.Write((short)1);
        writer.Write((short)24);
        foreach (int number in new[] { 0, 48 * 16 * 3, 2835, 2835, 0, 0 })
        {
            writer.Write(number);
        }
        for (int y = 0; y < 16; y++)
        {
            for (int x = 0; x < 48; x++)
            {
                writer.Write(hash, x / 16 * 3, 3);
            }
        }
        return Convert.ToBase64String(bitmap.ToArray());
    }

    // ---------------------------------------------------------------- helpers

    private static List<string[]> Entries()
    {
        return Colours.SelectMany(colour => Things.Select(thing => new[] { (colour[..3] + "-" + thing[..3]).ToUpper(), colour + " " + thing })).ToList();
    }

    private IEnumerable<KeyValuePair<string, string>> Shared()
    {
        return values.Where(pair => !pair.Key.StartsWith("LOGIN.") && pair.Key != "FORM_PWTXT");
    }

    private string Report()
    {
        return "User: " + user + "\nCompany: " + company + "\nSession: " + id + "\n" + string.Concat(Shared().Select(pair => pair.Key + " = " + pair.Value + "\n")) +
            string.Concat(attachments.Select(a => "Attachment " + a + "\n"));
    }

    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    private string ValueOf(string field, string fallback = "") => values.TryGetValue(field, out string value) ? value : fallback;

    private bool On(string field) => ValueOf(field) == "true";

    private string Label(string field) => (string)Find(shown, field)?["properties"]?["label"] ?? field;

    private void Keep(string source, string value)
    {
        string type = (string)Find(shown, source)?["type"];
        if (value != "" && type != null && InputTypes.Contains(type) && type is not ("chk" or "rdo" or "tglb"))
        {
            values[source] = value;
        }
    }

    private List<string> Inputs()
    {
        return Nodes(shown ?? new JObject()).Where(n => InputTypes.Contains((string)n["type"]) && (string)n["type"] != "readOnly").Select(Id).ToList();
    }

    private string Next(string field)
    {
        List<string> inputs = Inputs();
        int index = inputs.IndexOf(field);
        return index >= 0 && index + 1 < inputs.Count ? inputs[index + 1] : field;
    }

    private JObject Text(string type, string id, string label) => Field(type, id, label, ValueOf(id));

    private static JObject Page(string title, string subtitle, params JObject[] children)
    {
        return new JObject { ["title"] = title, ["content"] = subtitle, ["children"] = new JArray(children) };
    }

    private static JObject Field(string type, string id, string label, params JObject[] children) => Field(type, id, label, null, null, null, children);

    private static JObject Field(string type, string id, string label, string value, bool? isChecked = null, JObject options = null, params JObject[] children)
    {
        JObject properties = new JObject();
        if (id != null) properties["id"] = id;
        if (label != null) properties["label"] = label;
        if (value != null) properties["value"] = value;
        if (isChecked != null) properties["checked"] = isChecked.Value;
        if (options != null) properties["options"] = options;
        JObject field = new JObject { ["type"] = type, ["properties"] = properties };
        if (children.Length > 0)
        {
            field["children"] = new JArray(children);
        }
        return field;
    }

    private static JObject Options(params string[] pairs)
    {
        JObject options = new JObject();
        for (int i = 0; i + 1 < pairs.Length; i += 2)
        {
            options[pairs[i]] = pairs[i + 1];
        }
        return options;
    }

    private static string Id(JToken node) => (string)node?["properties"]?["id"];

    private static string Value(JObject node) => (string)node["type"] == "propertycheckbox" ? Str(node["properties"]["checked"]) : Str(node["properties"]["value"]);

    private static string Str(JToken token) => token == null || token.Type == JTokenType.Null ? "" : token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false") : token.ToString();

    private static string Sanitize(string name) => Regex.Replace(name ?? "", "[^0-9A-Za-z_]", "");

    /// <summary>The fields with an id, depth first; the rows of tables, cards and charts are not fields.</summary>
    private static IEnumerable<JObject> Nodes(JToken parent)
    {
        foreach (JObject child in (parent["children"] as JArray ?? new JArray()).OfType<JObject>().ToList())
        {
            if (Id(child) != null)
            {
                yield return child;
            }
            if ((string)child["type"] is not ("datagrid" or "card" or "bar" or "pie" or "line"))
            {
                foreach (JObject node in Nodes(child))
                {
                    yield return node;
                }
            }
        }
    }

    private static JObject Find(JToken root, string id)
    {
        return (root as JContainer)?.Descendants().OfType<JObject>().FirstOrDefault(o => o["properties"] is JObject && Id(o) == id);
    }
}
