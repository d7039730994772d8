/*
 * Names the six units by which Add and Subtract shift a moment.
 */
using System.Text.Json.Serialization;

namespace Moment {
    public enum MomentType {
        Seconds,
        Minute,
        Hour,
        Day,
        Month,
        Year
    }
}
