using System.Threading.Tasks;

namespace Cyrotor.Services
{
    /// <summary>
    /// The phone's camera and photo library; implemented by the platform. Each gives the path of
    /// the photo's file, or null when the user takes or picks none.
    /// </summary>
    public interface IPhotoPicker
    {
        Task<string> TakePhotoAsync();

        Task<string> PickPhotoAsync();
    }
}
