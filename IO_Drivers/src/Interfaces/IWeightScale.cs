/*
 * Defines an asynchronous weighing contract: the caller passes a description, a price and a tare,
 * and gets back a status message paired with a weight. The status values separate success and
 * timeout from failures caused by settings, price, tare, text, scale motion and weight range.
 */
using System.Threading.Tasks;

namespace IO_Drivers.Interfaces
{
    #region Enums
    public enum WeightScaleResponseMessage
    {
        Success,
        Timeout,
        GeneralError,
        ParityError,
        InvalidSettings,
        InvalidBasePrice,
        InvalidTare,
        InvalidText,
        ScaleInMotion,
        ScaleNotInMotionSinceLastWeight,
        NoPriceCalculation,
        WeightIsLessThenMinimum,
        ScaleIsLessThenZero,
        ScaleIsOverloaded,
        UnknownError
    }
    #endregion

    /// <summary>
    /// What a scale answered: Weight is usable only when Message is Success.
    /// </summary>
    public class CurrentWeightResponse
    {
        public WeightScaleResponseMessage Message;
        public double Weight;
    }

    public interface IWeightScale
    {
        #region Methods
        /// <summary>
        /// The tare may be omitted, in which case 0 is passed.
        /// </summary>
        public Task<CurrentWeightResponse> GetCurrentWeight(string Description, double Price, double Tare = 0);
        #endregion
    }
}
