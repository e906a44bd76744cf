namespace Cyrotor.Services
{
    /// <summary>
    /// Screen size in pixels, pixel densities and scale; implemented by the platform.
    /// </summary>
    public interface IDisplay
    {
        double Height { get; }
        double Width { get; }
        double Xdpi { get; }
        double Ydpi { get; }
        double Scale { get; }
    }
}
