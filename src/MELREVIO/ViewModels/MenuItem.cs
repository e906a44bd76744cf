/*
 * Menu entry data: icon glyph, title, details, and the key MainPageViewModel navigates to;
 * ToString yields Title.
 */
using Cyrotor.Interfaces;

namespace MELREVIO.ViewModels
{
    public class MenuItem : CommandableListItem
    {
        public string FontImage { get; set; }
        public string Title { get; set; }
        public string Details { get; set; }
        public string NavigationKey { get; set; }
        public override string ToString()
        {
            return Title;
        }

    }
}
