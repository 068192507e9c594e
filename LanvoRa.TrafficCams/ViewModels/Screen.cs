/*
 * Names screens; MapView records Screen.Map in MainViewModel.CurrentScreen on arrival.
 */
namespace LanvoRa.TrafficCams.ViewModels
{
    public enum Screen
    {
        Map,
        Cameras,
        CameraDetails,
        Favorites
    }
}
