/*
 * Declares an empty internal class that holds no state or behaviour.
 */
namespace LanvoRa.Framework
{
    class CityViewModel
    {
    }
}
