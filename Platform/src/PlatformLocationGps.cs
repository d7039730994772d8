/*
 * Value type pairing two public mutable doubles, Lat and Lng, which are copied on assignment.
 */
namespace Platform;
public struct PlatformLocationGps
{
    public double Lat;
    public double Lng;
}
