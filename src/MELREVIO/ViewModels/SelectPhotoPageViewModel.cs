/*
 * Lets the user take or pick a photo for a route stop, shows it, and posts it with the stop's
 * description and the user's notes to the files host. OnNavigatedTo fills PhotoAbout from the stop
 * passed in. The take and select commands both go through ShowPhoto, which records the file path
 * that the upload later reads, and the upload will not run without that path. IsBusy is set for
 * the length of an upload and disables all three commands through ObservesProperty.
 */
using MELREVIO.Models;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Services;
using Cyrotor.ViewModels;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MELREVIO.ViewModels
{
    /// <summary>
    /// A photo of a route stop, from the phone's camera or its photo library, sent with its subject
    /// and notes to the files host.
    /// </summary>
    public class SelectPhotoPageViewModel : ViewModelBase
    {
        private string _photoAbout;
        private ImageSource _selectedPhoto;
        private string _selectedPhotoPath;
        private string _photoDescription;
        private string _instructions;

        public string PhotoAbout
        {
            get { return _photoAbout; }
            set { SetProperty(ref _photoAbout, value); }
        }

        public ImageSource SelectedPhoto
        {
            get { return _selectedPhoto; }
            set { SetProperty(ref _selectedPhoto, value); }
        }

        public string SelectedPhotoPath
        {
            get { return _selectedPhotoPath; }
            set { SetProperty(ref _selectedPhotoPath, value); }
        }

        public string PhotoDescription
        {
            get { return _photoDescription; }
            set { SetProperty(ref _photoDescription, value); }
        }

        public string Instructions
        {
            get { return _instructions; }
            set { SetProperty(ref _instructions, value); }
        }

        public DelegateCommand TakePhotoCommand { get; set; }
        public DelegateCommand SelectPhotoCommand { get; set; }
        public DelegateCommand UploadPhotoCommand { get; set; }

        public SelectPhotoPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            // The camera and library commands never set IsBusy themselves, so only a running
            // upload disables these commands.
            TakePhotoCommand = new DelegateCommand(ExecuteTakePhoto, () => !IsBusy).ObservesProperty(() => IsBusy);
            SelectPhotoCommand = new DelegateCommand(ExecuteSelectPhoto, () => !IsBusy).ObservesProperty(() => IsBusy);
            UploadPhotoCommand = new DelegateCommand(ExecuteUploadPhoto, () => !IsBusy).ObservesProperty(() => IsBusy);
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            // Only the stop's description is kept here; the stop object itself is not stored.
            PhotoAbout = (parameters[str.Stop] as RouteStop).StopDescription;
        }

        private async void ExecuteTakePhoto()
        {
            // The picker service is looked up from DependencyService again on each tap.
            ShowPhoto(await DependencyService.Get<IPhotoPicker>().TakePhotoAsync());
        }

        private async void ExecuteSelectPhoto()
        {
            ShowPhoto(await DependencyService.Get<IPhotoPicker>().PickPhotoAsync());
        }

        /// <summary>
        /// No path (the camera or the library was cancelled) keeps the photo shown before.
        /// </summary>
        private void ShowPhoto(string path)
        {
            if (null == path)
                return;
            SelectedPhotoPath = path;
            SelectedPhoto = ImageSource.FromFile(path);
            // Clears any earlier prompt or upload message, because a new photo starts a new
            // upload.
            Instructions = "";
        }

        private async void ExecuteUploadPhoto()
        {
            // Checks the path rather than SelectedPhoto, because the upload reads the file at that
            // path.
            if (string.IsNullOrEmpty(SelectedPhotoPath))
            {
                Instructions = str.Take_or_select_a_photo_first;
                return;
            }

            this.IsBusy = true;
            Logger.BeginContext(str.SelectPhotoPage);
            Logger.LogInfo("ExecuteUploadPhoto");
            try
            {
                await UploadPhotoAsync();
                // Reached only when the post returned a success status; any other status throws
                // from EnsureSuccessStatusCode into the catch below.
                Instructions = str.Photo_uploaded;
            } catch (Exception ex)
            {
                Logger.LogError(ex);
                // The alert text is built by the logger from the SelectPhotoPage context opened
                // above, so it carries the messages of this attempt.
                await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.SelectPhotoPage), str.Close);
            }
            // Runs after both outcomes, because the catch reports the exception and does not
            // rethrow it.
            this.IsBusy = false;
            // The context is closed only after the alert above has read its messages.
            Logger.EndContext(str.SelectPhotoPage);
        }

        /// <summary>
        /// One form post to the files host: the subject, the notes and the image. A new client
        /// takes the platform's proxy setting as it stands.
        /// </summary>
        private async Task UploadPhotoAsync()
        {
            // The file name, for example IMG_01.jpg from /data/photos/IMG_01.jpg, names the form's
            // file part and, escaped, ends the post address.
            string name = Path.GetFileName(SelectedPhotoPath);
            using (var client = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                // A null subject or null notes are sent as empty fields, so the form always has
                // all three parts.
                form.Add(new StringContent(PhotoAbout ?? ""), "Subject");
                form.Add(new StringContent(PhotoDescription ?? ""), "Notes");
                // The whole file is read into memory in one call before the post starts.
                form.Add(new ByteArrayContent(File.ReadAllBytes(SelectedPhotoPath)), "Photo", name);
                using (HttpResponseMessage response = await client.PostAsync(AppSettings.CyrotorFilesUri + Uri.EscapeDataString(name), form))
                    response.EnsureSuccessStatusCode();
            }
        }
    }
}
