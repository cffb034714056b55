/*
 * Three fixed GUIDs, created once per process as static readonly fields, that identify kinds of
 * bound data by value.
 */
using System;

namespace CymeNia.UDF.Databinding
{
    public class BoundDataTypeGuids
    {
        //Database data
        public static readonly Guid DatabaseData = new Guid("0CEAA74E-D42F-4D8D-99B2-35C2456E7A43");
        public static readonly Guid SerializedData = new Guid("41EAA232-1026-4183-9825-680CEA0BA0F2");
        public static readonly Guid DateTimeData = new Guid("6BD40E77-F9DE-4629-A472-11DF1376A990");
    }
}
