/*
 * Checks two paths that the personalization and debugger forms rely on.
 * DictionaryPropertyGridAdapter turns a PersonalizationModel's Variables into property
 * descriptors. Caption, category, description and read-only state come from the Attributes entry
 * whose key matches, even when only the case differs; with no match, the descriptor falls back to
 * the key and the value's type. Edits are written back into Variables, and attribute changes made
 * after the adapter exists are seen once Refresh is called. Json.NET frames deserialize into
 * Beans.Parser.Action, with numbers landing in string fields and nested debugger values kept as
 * JSON.
 */
using System.ComponentModel;
using FlexiDesktop.Personalization;
using Newtonsoft.Json;
using Xunit;

namespace FlexiDesktop.Tests
{
    public class ModelTests
    {
        // As PersonalizationForm.ShowData builds the page grid: attributes keyed by label, values
        // under the same keys, plus a "Page^" value that setDefaultValue writes with no attribute.
        private static PersonalizationModel HeaderModel()
        {
            PersonalizationModel model = new PersonalizationModel();
            // Description carries the attribute's index as text ("0", "1"), and DisplayName may
            // differ from the key, as "Level*" does; both are read back through the descriptor.
            model.Attributes.Add("Level", new PropertyAttributes { Category = "Global", Description = "0", DisplayName = "Level*", ID = "LEVEL", Index = 0 });
            model.Attributes.Add("Value", new PropertyAttributes { Category = "Global", Description = "1", DisplayName = "Value", ID = "VALUE", Index = 1 });
            model.Variables["Level"] = "Site";
            model.Variables["Value"] = "Global";
            // No attribute is added for "Page^Title", so its descriptor must fall back to the key
            // for its caption and to the bool value for its type.
            model.Variables["Page^Title"] = true;
            // The adapter is given the model's own dictionaries, which is how later attribute
            // changes and edits reach it in the other tests.
            model.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(model.Variables, model.Attributes);
            return model;
        }

        [Fact]
        public void AdapterShowsEachVariableWithTheAttributesOfItsKey()
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(HeaderModel().SelectedObj);

            // The descriptors are expected in the order the keys were added to Variables, with the
            // key that has no attribute last.
            Assert.Equal(new[] { "Level", "Value", "Page^Title" }, new[] { properties[0].Name, properties[1].Name, properties[2].Name });
            PropertyDescriptor level = properties["Level"];
            Assert.Equal("Level*", level.DisplayName);
            Assert.Equal("Global", level.Category);
            Assert.Equal("0", level.Description);
            // A null component still yields "Site", because the descriptor reads straight from the
            // Variables dictionary it was given.
            Assert.Equal("Site", level.GetValue(null));
            Assert.Equal("Page^Title", properties["Page^Title"].DisplayName);
            Assert.Equal(typeof(bool), properties["Page^Title"].PropertyType);
            // With no attribute saying otherwise, the entry is editable.
            Assert.False(properties["Page^Title"].IsReadOnly);
        }

        [Fact]
        public void AdapterPairsAnAttributeWhoseKeyDiffersOnlyInCase()
        {
            // TestForm adds the attribute as "Show Popup" and the value as "Show popup".
            PersonalizationModel model = new PersonalizationModel();
            // The attribute key "Show Popup" and the variable "Show popup" differ only in case.
            // Pairing must ignore case, or the read-only flag and the empty category would not
            // come through.
            model.Attributes.Add("Show Popup", new PropertyAttributes { Category = "", Description = "", DisplayName = "Show popup", ID = "TestP", IsReadOnly = true });
            model.Variables["Show popup"] = "Test";

            PropertyDescriptor property = new DictionaryPropertyGridAdapter<string, object>(model.Variables, model.Attributes).GetProperties()["Show popup"];

            Assert.True(property.IsReadOnly);
            Assert.Equal("", property.Category);
        }

        [Fact]
        public void AdapterShowsAttributesChangedAfterItWasMade()
        {
            // Choosing Site makes Value read-only, an edit marks its caption with *, then the form
            // refreshes the adapter it made before.
            PersonalizationModel model = HeaderModel();
            model.Attributes["Value"].IsReadOnly = true;
            model.Attributes["Value"].DisplayName = "Value*";
            // The read-only flag and the new caption above were set after the adapter was built;
            // Refresh makes the existing adapter rebuild its descriptors from Attributes.
            model.SelectedObj.Refresh();

            PropertyDescriptor value = TypeDescriptor.GetProperties(model.SelectedObj)["Value"];
            Assert.True(value.IsReadOnly);
            // The read-only state must appear both in IsReadOnly and as a ReadOnlyAttribute among
            // the descriptor's attributes.
            Assert.True(((ReadOnlyAttribute)value.Attributes[typeof(ReadOnlyAttribute)]).IsReadOnly);
            Assert.Equal("Value*", value.DisplayName);
        }

        [Fact]
        public void AdapterWritesAnEditIntoTheFormsVariables()
        {
            PersonalizationModel model = HeaderModel();

            // SetValue on the descriptor writes into model.Variables, so the form sees the edit
            // without copying it back.
            TypeDescriptor.GetProperties(model.SelectedObj)["Value"].SetValue(model.SelectedObj, "Org 1");

            Assert.Equal("Org 1", model.Variables["Value"]);
        }

        [Fact]
        public void PersonalizationFrameDeserializesAsTheFormsReadIt()
        {
            // A frame as ClientService.OnMessage deserializes it: numbers where strings are read,
            // the page tree under content.content, and a row's options and flags.
            string frame = "{'action_type':'PERSONALIZATION','content':{'proc_time':12,'action':7,'return_status':'S','value':'x','content':{'type':'Page','children':["
                + "{'children':[{'type':'lov','properties':{'id':'LEVEL','label':'Level','value':'Site','is_changed':true,'options':{'Site':'Site','User':'User'}}}]},"
                + "{'children':[{'type':'propertycheckbox','properties':{'id':'P^Show','label':'Show','checked':true,'name':'page_class'}}]}]}}}";

            // Json.NET accepts the single-quoted JSON; each field sits two levels of children
            // below content.content.
            Beans.Parser.Action action = JsonConvert.DeserializeObject<Beans.Parser.Action>(frame);

            Assert.Equal(12, action.content.proc_time);
            // The number 7 arrives in a string field as "7", while proc_time keeps 12 as a number.
            Assert.Equal("7", action.content.action);
            Beans.Parser.FieldProperties level = action.content.content.children[0].children[0].properties;
            Assert.True(level.is_changed);
            Assert.Equal("User", level.options["User"]);
            Beans.Parser.Field show = action.content.content.children[1].children[0];
            Assert.Equal("propertycheckbox", show.type);
            // The member is named @checked because checked is a C# keyword; the JSON key "checked"
            // maps onto it.
            Assert.True(show.properties.@checked);
            Assert.Equal("page_class", show.properties.name);
        }

        [Fact]
        public void DebuggerFrameKeepsNestedVariablesAsJsonText()
        {
            // DebuggerForm shows a variable's ToString(); JSON text starting with { or [ opens the
            // variable form.
            string frame = "{'action_type':'DEBUGGER','options':['Step','Continue'],'content':{'trigger':'T','lines':['a=1'],'breakpoints':[2],'current_line':1,"
                + "'variables':['a','o'],'local_variables':{'a':'1','o':{'k':'v'}}}}";

            Beans.Parser.Action action = JsonConvert.DeserializeObject<Beans.Parser.Action>(frame);

            // The numeric breakpoint 2 becomes the string "2", the form DebuggerForm converts with
            // Convert.ToInt16.
            Assert.Equal("2", action.content.breakpoints[0]);
            Assert.Equal("1", action.content.local_variables["a"].ToString());
            // The object value is kept as a JSON token, so its ToString gives JSON text starting
            // with "{", while the plain "1" prints unchanged.
            Assert.StartsWith("{", action.content.local_variables["o"].ToString());
        }
    }
}
