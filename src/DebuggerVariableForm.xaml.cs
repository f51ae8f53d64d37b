/*
 * Shows the JSON object in value as an editable property grid. On load, ShowData parses the object
 * into a dictionary. For each key it registers a PersonalizationModel attribute, adds a grid
 * property definition, and stores the value's text. An adapter over those variables and attributes
 * then becomes the grid's selected object. When value is null or empty, the grid stays empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using System.Windows.Threading;
using DevExpress.Xpf.PropertyGrid;
using DevExpress.Xpf.Docking;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using FlexiDesktop.Personalization;
using FlexiDesktop.Controls;

namespace FlexiDesktop {
    /// <summary>
    /// Interaction logic for DebuggerVariableForm.xaml
    /// </summary>
    public partial class DebuggerVariableForm : Window {
        private PersonalizationModel headerModel;
        public string value;

        public DebuggerVariableForm() {
            this.InitializeComponent();
        }

        private void ShowData() {
            if (!string.IsNullOrEmpty(value)) {
                headerModel = new PersonalizationModel();
                // Only a JSON object parses here; other JSON, or invalid text, throws. Nested
                // objects and arrays stay as values and appear as their JSON text.
                IDictionary<string, object> model = JsonConvert.DeserializeObject<Dictionary<string, object>>(value);

                foreach (string attribute in model.Keys) {
                    Personalization.PropertyAttributes attr = new Personalization.PropertyAttributes();
                    attr.Category = "Detail";
                    attr.IsReadOnly = false;
                    // Description and Index both read the count before the Add, so the first key
                    // gets 0, the second 1, and so on in parsing order.
                    attr.Description = headerModel.Attributes.Count.ToString() ?? "";
                    attr.DisplayName = attribute;
                    attr.ID = attribute;
                    attr.Type = "string";
                    attr.Index = headerModel.Attributes.Count;
                    headerModel.Attributes.Add(attribute, attr);

                    PropertyDefinitionBase prop = new PropertyDefinition();
                    prop.Header = attribute;
                    prop.Path = attribute;
                    propertyGrid.PropertyDefinitions.Add(prop);

                    // A JSON null becomes "", so every variable is a string.
                    headerModel.Variables[attribute] = model[attribute]?.ToString() ?? "";
                }

                headerModel.SelectedObj = new DictionaryPropertyGridAdapter<string, object>(headerModel.Variables, headerModel.Attributes);
                this.propertyGrid.DataContext = headerModel;
                this.propertyGrid.ExpandCategoriesWhenSelectedObjectChanged = true;
            }
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e) {
            // Dispatches on the clicked button's Name; only tbtnClose has an action, and other
            // names fall through with no effect.
            Button button = e.Source as Button;
            string key = button.Name ?? "";

            switch (key) {
                case "tbtnClose":
                    this.Close();
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.ShowData();
        }
    }
}
