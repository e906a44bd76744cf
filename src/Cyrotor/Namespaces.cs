// Namespaces that app files import but that hold no types.
namespace Cyrotor { }
namespace Cyrotor.Net { }
namespace Cyrotor.RestHelper { }
namespace Cyrotor.Repository { }
namespace Cyrotor.DataUtilities { }
namespace Cyrotor.Interfaces.ArgsReturn { }
