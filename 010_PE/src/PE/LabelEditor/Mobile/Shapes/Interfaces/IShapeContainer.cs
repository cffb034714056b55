/*
 * Shape that holds child shapes and a zone id; AddShape, RemoveShape and ArrangeShape manage the
 * children listed in Shapes.
 */
using PE.LabelEditor.Mobile.Shapes.ShapeGroup;
using System;
using System.Collections.Generic;
using Label = PE.LabelEditor.Mobile.Label;

//Resources/Shapes/IShapeContainer.cs

namespace PE.LabelEditor.Mobile.Shapes.Interfaces
{
    public interface IShapeContainer : IShape
    {
        IList<IShape> Shapes { get; }

        Guid ZoneId { get; set; }

        void AddShape(IShape shape);

        void RemoveShape(IShape shape);

        bool HasValue();

        void ArrangeShape(IShape theShape);
    }
}
