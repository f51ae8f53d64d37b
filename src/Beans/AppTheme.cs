/*
 * Holds the theme settings as process-wide static values that other classes read when styling
 * controls; BeanPool, for example, reads the button colours as brush strings when it builds a
 * button. No defaults are set here, so strings stay null, flags false and numbers zero until code
 * elsewhere assigns them.
 */
namespace FlexiDesktop.Beans
{
    public static class AppTheme
    {
        public static string ActionBarPosition;
        public static string Alignment;
        public static string BodyColor;
        public static string BodyColorSecond;
        public static string BodyTextColor;
        /// <summary>
        /// ButtonColor and ButtonTextColor must hold strings that BrushConverter accepts, such as
        /// "Red" or "#FF0000", before any button is built, because createButton converts them with
        /// no fallback.
        /// </summary>
        public static string ButtonColor;
        public static int ButtonCornerRadius;
        public static string ButtonStyle;
        public static string ButtonTextColor;
        public static string ButtonRender;
        public static string Color;
        public static bool Divider;
        public static bool FloatingLabel;
        public static string Font;
        public static string HeaderTextColor;
        public static string LOVIcon;
        public static string MenuStyle;
        public static string RequiredField;
        public static string TextFieldStyle;
        public static string TitleAlignment;

        public static string statusTextColor;
        public static string statusActionColor;

        public static string goodStatusBackgroundColor;
        public static string badStatusBackgroundColor;
        public static string neutralStatusBackgroundColor;

        public static string dataTable { get; set; }
    }
}
