/*
 * Two states of whether the point service can be used.
 */
namespace Obvifen.Loyalty.Core.Business.Membership
{
   public enum PointServiceAvailabilityCode
    {
        Available,
        Unavailable
    }
}
