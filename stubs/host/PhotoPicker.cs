// Stand-in for the phone's platform: the camera and the photo library, both in the data folder.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrotor.Services;
using Xamarin.Forms;

namespace MELREVIO.Host
{
    /// <summary>
    /// The camera writes a blank placeholder image into the data folder; the library offers the
    /// images in that folder as an action sheet (answer with alert I).
    /// </summary>
    sealed class HostPhotoPicker : IPhotoPicker
    {
        // A 1x1 white PNG.
        static readonly byte[] Blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");
        static readonly string[] ImageTypes = { ".png", ".jpg", ".jpeg" };
        readonly string _dataDir;

        public HostPhotoPicker(string dataDir)
        {
            _dataDir = dataDir;
        }

        public Task<string> TakePhotoAsync()
        {
            string path = Path.Combine(_dataDir, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".png");
            File.WriteAllBytes(path, Blank);
            return Task.FromResult(path);
        }

        public async Task<string> PickPhotoAsync()
        {
            var names = Directory.GetFiles(_dataDir).Where(f => ImageTypes.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(Path.GetFileName).OrderBy(n => n).ToArray();
            string picked = await Application.Current.MainPage.DisplayActionSheet("Photos", "Cancel", null, names);
            return names.Contains(picked) ? Path.Combine(_dataDir, picked) : null;
        }
    }
}
