using Xamarin.Forms;
using Prism.Events;

namespace Cyrotor.ViewModels
{
    /// <summary>
    /// Basic VM args and prism event handler use
    /// </summary>
    public class VMAppContextArgs
    {
        public string _eventInfo;
        public object _context;
        public VMAppContextArgs(object context, string eventInfo = "")
        {
            _eventInfo = eventInfo;
            _context = context;
        }
    }
    /// <summary>
    /// A Prism event published with the app context argument.
    /// </summary>
    public class VMAppContextSet : PubSubEvent<VMAppContextArgs> { };
    /// <summary>
    /// Basic VM nav args and prism event handler use
    /// </summary>
    public class NavRequestEventArgs
    {
        public string _target;
        public object _parameters;
        public NavRequestEventArgs(string target, object parameters = null)
        {
            _target = target;
            _parameters = parameters;
        }
    }

    /// <summary>
    /// A Prism event that asks some subscriber to navigate to _target.
    /// </summary>
    public class VMNavRequest : PubSubEvent<NavRequestEventArgs> { };
}
