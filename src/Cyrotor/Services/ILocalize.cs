namespace Cyrotor.Services
{
    /// <summary>
    /// Sets the current thread's culture from the device's language; implemented by the platform.
    /// </summary>
    public interface ILocalize
    {
        void SetLocale();
    }
}
