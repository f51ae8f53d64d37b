/*
 * A button editor whose button opens a modal LovForm. The form is seeded from the Level and Value
 * variables of the personalization form's header, and the value it leaves behind is written back
 * to Value. All the state involved is shared through static Util members.
 */
using DevExpress.Xpf.Editors;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using System;
using System.Windows;

namespace FlexiDesktop.Personalization
{
    public class LOVEditor : ButtonEdit
    {
        public LOVEditor()
        {
            this.DefaultButtonClick += LOVEditor_DefaultButtonClick;
        }
        private void LOVEditor_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // When the current level is Site, clicking the button does nothing.
            if (!Util.personalizationForm.currentLevel.Equals("Site"))
            {
                // A missing or null Level becomes an empty string.
                var level = Util.personalizationForm.headerModel.Variables["Level"]?.ToString() ?? "";
                if (!level.Equals("Site"))
                {
                    // Builds an action 2 message that carries the header's level and value. It is
                    // sent only when that level is not Site.
                    String message = "'action':2, 'content':{'level':'" + level + "','value':'" + Util.personalizationForm.headerModel.Variables["Value"]?.ToString() + "'}";
                    NETKeyListener.sendStringPers(message);
                    Util.isLov = true;
                    Util.personalizationForm.lastValue = "";
                }
                Util.lovForm = new LovForm();
                Util.lovForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                Util.lovForm.value = Util.personalizationForm.headerModel.Variables["Value"]?.ToString() + String.Empty;
                Util.lovForm.level = level + String.Empty;
                // ShowDialog blocks until the form closes, so the next lines read whatever value
                // the form left.
                Util.lovForm.ShowDialog();
                Util.personalizationForm.isMoveNext = true;
                Util.personalizationForm.headerModel.Variables["Value"] = Util.lovForm.value;
                // Cleared so that Util.lovForm is non-null only while the dialog is open.
                Util.lovForm = null;
            }
        }
    }
}
