using Cyrotor.ViewModels;

namespace MELREVIO.ViewModels
{
    public class RouteListPageViewModel : ViewModelBase
    {
    }
}
