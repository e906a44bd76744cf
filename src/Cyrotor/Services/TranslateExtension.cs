using System;
using MELREVIO.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cyrotor.Services
{
    /// <summary>
    /// XAML {i18n:Translate KEY}: the text of KEY in the app's resources, or the key itself when
    /// there is none.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }
    }
}
