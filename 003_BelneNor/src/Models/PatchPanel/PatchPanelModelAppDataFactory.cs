using System;
using CymeNia.UDF;

namespace BelneNor.Models.PatchPanel
{
    /// <summary>
    /// Application data factory responsible for creating a patch panel application data object based on application data's type ID.
    /// </summary>
    internal class PatchPanelModelAppDataFactory : ApplicationDataFactory
    {
        /// <summary>
        /// Must equal PatchPanelModelAppData.TypeId so stored data with that ID is rebuilt by this
        /// factory.
        /// </summary>
        public override Guid DataId => PatchPanelModelAppData.TypeId;

        /// <summary>
        ///  Creates a patch panel model catalog data object.
        /// </summary>
        /// <returns>A patch panel model catalog data object.</returns>
        public override ApplicationData Create() => new PatchPanelModelAppData();
    }
}
