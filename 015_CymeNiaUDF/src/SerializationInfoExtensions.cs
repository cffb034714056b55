/*
 * Stores an EntityBase in a SerializationInfo under one name: the entity's type name and assembly
 * name go in two companion entries, and its own UDF binary serialization goes in as a byte array.
 * GetEntityBase reverses this by rebuilding the type from those two strings, creating an instance
 * by reflection and reading the bytes back into it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace CymeNia.UDF
{
	public static class SerializationInfoExtensions
	{
		public static void AddEntityBase(this SerializationInfo serializationInfo, string name, EntityBase value)
		{
			serializationInfo.AddValue(name + "Type", value.GetType().FullName);
			serializationInfo.AddValue(name + "TypeAssembly", value.GetType().Assembly.GetName().Name);

			using (MemoryStream stream = new MemoryStream())
			{
				// The parent region is cleared for serialization and restored on the caller's entity afterwards.
				var parentRegion = value.ParentRegion;
				value.ParentRegion = null;
				// The finally puts the parent region back even when Serialize throws, so the
				// caller's entity is not left detached.
				try
				{
					value.Serialize(new UdfBinaryWriter(stream), new UdfSerializationContext() { UdfSchemaVersion = Design.UdfSchemaVersion });
				}
				finally
				{
					value.ParentRegion = parentRegion;
				}
				stream.Position = 0;

				serializationInfo.AddValue(name, stream.ToArray());
			}
		}

		public static EntityBase GetEntityBase(this SerializationInfo serializationInfo, string name)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				byte[] buffer = (byte[])serializationInfo.GetValue(name, typeof(byte[]));
				stream.Write(buffer, 0, buffer.Length);
				stream.Position = 0;

				string typeName = serializationInfo.GetString(name + "Type");
				string typeAssembly = serializationInfo.GetString(name + "TypeAssembly");
				// Type.GetType receives "FullName, AssemblyName", an assembly-qualified name, and
				// Activator.CreateInstance needs a parameterless constructor on that type.
				EntityBase entity = (EntityBase)Activator.CreateInstance(Type.GetType(typeName + ", " + typeAssembly));
				entity.Initialize();
				entity.Deserialize(new UdfBinaryReader(stream), new UdfSerializationContext() { UdfSchemaVersion = Design.UdfSchemaVersion });

				return entity;
			}
		}
	}
}
