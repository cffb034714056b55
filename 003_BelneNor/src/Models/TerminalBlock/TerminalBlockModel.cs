/*
 * Describes a terminal block's layout and keeps a list of such models in a design's application
 * data under a fixed GUID. GetAppDataInstance finds that store or creates it, and SaveToStream and
 * InitializeFromStream write and read the same fields in the same order. DualEntities is neither
 * serialized to JSON nor written to the stream, so loaded models start with it empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using BelneNor.Controls;
using CymeNia.UDF;

namespace BelneNor.Models.TerminalBlock
{
	public class TerminalBlockModel : ICloneable, IDualEntityModel
	{
		public const double DefaultPitchInInches = 0.15;
		public bool IsVertical { get; set; }
		public TerminalBlockSeparatorType Separator { get; set; }
		public double DefaultPitch { get; set; }
		/// <summary>
		/// Width is the default pitch itself: DefaultPitch 0.15 gives Width 0.15.
		/// </summary>
		public double Width => DefaultPitch;

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Both lists are copied into new lists, so changing the clone's lists leaves the
		/// original's alone, but the DualEntity items are shared.
		/// </summary>
		public virtual TerminalBlockModel Clone()
		{
			return new TerminalBlockModel
			{
				IsVertical = IsVertical,
				Separator = Separator,
				DefaultPitch = DefaultPitch,
				PitchConfiguration = new List<double>(PitchConfiguration),
				DualEntities = new List<DualEntity>(DualEntities)
			};
		}

		public List<double> PitchConfiguration { get; set; } = new List<double>();
		
		[JsonIgnore]
		public List<DualEntity> DualEntities { get; set; } = new List<DualEntity>();
	}

	public class TerminalBlockModelAppData : ApplicationData
	{
		public const int AppDataSchemeVersion = 1;
		public static readonly Guid TypeId = new Guid("018515E4-0617-4193-88D3-E54006169FEE");

		public IList<TerminalBlockModel> TerminalBlockModels { get; } = new List<TerminalBlockModel>();

		public TerminalBlockModelAppData() : base(TypeId)
		{
		}

		/// <summary>
		/// Returns null when nothing is stored under TypeId and createIfNotExists is false;
		/// otherwise a new store is built by the factory and added to the design, so later calls
		/// find it.
		/// </summary>
		public static TerminalBlockModelAppData? GetAppDataInstance(CymeNia.UDF.Design design, bool createIfNotExists = false)
		{
			var appData = design.AppData.ContainsKey(TypeId) ? design.AppData[TypeId] as TerminalBlockModelAppData : null;
			if (appData == null && createIfNotExists)
			{
				appData = (TerminalBlockModelAppData)new TerminalBlockModelAppDataFactory().Create();
				design.AppData.Add(TypeId, appData);
			}
			return appData;
		}

		/// <summary>
		/// Only an orientation change counts as breaking; separator or pitch changes return false.
		/// </summary>
		public static bool AreBreakingChangesBeingMade(TerminalBlockModel originalModel, TerminalBlockModel changedModel)
		{
			// Makes width incorrect.
			if (originalModel.IsVertical != changedModel.IsVertical)
				return true;

			return false;
		}

		/// <summary>
		/// Layout: scheme version, model count, then for each model the vertical flag, separator
		/// name, default pitch, pitch count and the pitches.
		/// </summary>
		protected override void SaveToStream(Stream stream, UdfSerializationContext context)
		{
			using (var dataStream = new MemoryStream())
			{
				using (var dataWriter = new UdfBinaryWriter(dataStream))
				{
					dataWriter.Write(AppDataSchemeVersion);

					dataWriter.Write(TerminalBlockModels.Count);
					foreach (var model in TerminalBlockModels)
					{
						dataWriter.Write(model.IsVertical);
						// Stored by enum name, so loading parses it by name and throws on an
						// unknown one.
						dataWriter.Write(model.Separator.ToString());
						dataWriter.Write(model.DefaultPitch);

						dataWriter.Write(model.PitchConfiguration.Count);
						foreach (var pitch in model.PitchConfiguration)
						{
							dataWriter.Write(pitch);
						}
					}

					dataStream.Seek(0, SeekOrigin.Begin);
					dataStream.CopyTo(stream);
				}
			}
		}

		/// <summary>
		/// Copies all input into memory first, and clears the list so that loading replaces its
		/// entries rather than appending to them.
		/// </summary>
		protected override void InitializeFromStream(Stream stream, UdfSerializationContext context)
		{
			using (var data = new MemoryStream())
			{
				using (var reader = new UdfBinaryReader(data))
				{
					stream.CopyTo(data);
					data.Seek(0, SeekOrigin.Begin);

					reader.ReadInt32(); // Scheme is not implemented yet.

					var cellCount = reader.ReadInt32();

					TerminalBlockModels.Clear();
					for (int i = 0; i < cellCount; i++)
					{
						var model = new TerminalBlockModel
						{
							IsVertical = reader.ReadBoolean(),
							Separator = Enum.Parse<TerminalBlockSeparatorType>(reader.ReadString()),
							DefaultPitch = reader.ReadDouble()
						};

						var pitchCount = reader.ReadInt32();
						model.PitchConfiguration = new List<double>(pitchCount);
						for (var j = 0; j < pitchCount; j++)
						{
							model.PitchConfiguration.Add(reader.ReadDouble());
						}

						TerminalBlockModels.Add(model);
					}
				}
			}
		}
	}

	public class TerminalBlockModelAppDataFactory : ApplicationDataFactory
	{
		public override Guid DataId => TerminalBlockModelAppData.TypeId;

		public override ApplicationData Create()
		{
			return new TerminalBlockModelAppData();
		}
	}
}
