/*
 * Lists orientation lock choices with fixed numbers, so an unset default value reads as
 * Unspecified.
 */
namespace dalvetra
{

    public enum OrientationLock
    {
        Unspecified = 0,
        Portrait = 1,
        Landscape = 2,
        ForwardLandscape=3,
        ReverseLandscape=4
    }
}
