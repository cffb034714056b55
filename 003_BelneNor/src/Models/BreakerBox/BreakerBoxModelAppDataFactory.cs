using CymeNia.UDF;

namespace BelneNor.Models.BreakerBox
{
    /// <summary>
    /// Application data factory responsible for creating a breaker box application data object based on application data's type ID.
    /// </summary>
    public class BreakerBoxModelAppDataFactory : ApplicationDataFactory
    {
        /// <summary>
        /// Must equal BreakerBoxModelAppData.TypeId so stored data with that ID is rebuilt by this
        /// factory.
        /// </summary>
        public override Guid DataId => BreakerBoxModelAppData.TypeId;

        /// <summary>
        ///  Creates a breaker box model app data object.
        /// </summary>
        /// <returns>A breaker box model app data object.</returns>
        public override ApplicationData Create() => new BreakerBoxModelAppData();
    }
}
