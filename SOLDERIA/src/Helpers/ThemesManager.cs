/*
 * Switches the running WPF application's theme. It maps a ThemesEnum value to a resource path
 * string and hands that path, as a relative Uri, to the App's own ChangeTheme method. Any enum
 * value without its own case falls to the default, which clears the application's merged resource
 * dictionaries instead of loading a theme.
 */
using SOLDERIA.Resources;
using System;

namespace SOLDERIA.Helpers
{
    public class ThemesManager
    {
        public static void ChangeTheme(Enums.ThemesEnum theme)
        {
            // Application.Current is cast to App, so this works only when the running application
            // object is that App class; otherwise the cast throws.
            App app = (App)System.Windows.Application.Current;
            switch (theme)
            {
                case Enums.ThemesEnum.BUREAUBLACK:
                    app.ChangeTheme(new Uri(Resources.Resources.THEME_BUREAUBLACK, UriKind.Relative));
                    break;
                case Enums.ThemesEnum.BUREAUBLUE:
                    app.ChangeTheme(new Uri(Resources.Resources.THEME_BUREAUBLUE, UriKind.Relative));
                    break;
                case Enums.ThemesEnum.EXPRESSIONLIGHT:
                    app.ChangeTheme(new Uri(Resources.Resources.THEME_EXPRESSIONLIGHT, UriKind.Relative));
                    break;
                case Enums.ThemesEnum.EXRESSIONDARK:
                    app.ChangeTheme(new Uri(Resources.Resources.THEME_EXPRESSIONDARK, UriKind.Relative));
                    break;
                case Enums.ThemesEnum.SHINYBLUE:
                    app.ChangeTheme(new Uri(Resources.Resources.THEME_SHINYBLUE, UriKind.Relative));
                    break;
                case Enums.ThemesEnum.SHINYRED:
                    app.ChangeTheme(new Uri(Resources.Resources.THEME_SHINYRED, UriKind.Relative));
                    break;
                case Enums.ThemesEnum.WHISTLERBLUE:
                    app.ChangeTheme(new Uri(Resources.Resources.THEME_WHISTLERBLUE, UriKind.Relative));
                    break;
                default:
                    app.Resources.MergedDictionaries.Clear();
                    break;
            }
        }
    }
}
