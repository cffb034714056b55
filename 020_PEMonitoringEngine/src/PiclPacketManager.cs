/*
 * Builds and reads framed PICL packets for one printer connection. Each outgoing JSON request is
 * wrapped in a 16-byte identifier GUID and a 4-byte length, and each incoming packet is routed by
 * its GUID to property handling or file-transfer handling. The expected order is: send the boot
 * packet, then pass its reply to GetSubscribeRequests, which records printer details and builds
 * the bidi lookup that later dispatching filters against. DispatchPacket splits property responses
 * into bidi, print-spooler and private groups, hands each group to the constructor's callbacks,
 * and returns follow-up request packets. Packets queued with EnqueuePiclPacket are drained by
 * GetNextOutputPacket under a counting semaphore.
 */
using PE.MonitoringEngine.Protocol.PICL;
using Constants = PE.MonitoringEngine.Protocol.PICL.Constants;
using CymeNia.Common.Framework;
using CymeNia.LabelPartsDB;
using System;
using System.Runtime.Serialization.Json;
using CymeNia.Logging;
using SimpleInjector;
using CymeNia.Common;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;

namespace PE.MonitoringEngine
{
	internal class PiclPacketManager : IPacketManager
	{
		public string DriverName { get; set; }

		/// <summary>
		/// Counts packets waiting in _outputPacketQueue. Each Enqueue is paired with one Release,
		/// so each successful wait in GetNextOutputPacket has a packet to dequeue.
		/// </summary>
		private readonly SemaphoreSlim _outputPacketQueueSemaphore = new SemaphoreSlim(0);
		private readonly Queue<byte[]> _outputPacketQueue = new Queue<byte[]>();
		private Action<List<PropertyGetResponse>> _updateBidiPropertiesAction;
		private Action<List<PropertyGetResponse>> _updatePrintQueuePropertiesAction;
		/// <summary>
		/// Boot get-requests, built from the embedded boot property list on the first GetBootPacket
		/// call and then reused for every heartbeat.
		/// </summary>
		private List<PropertyGetRequest> _bootRequests;
		/// <summary>
		/// Properties treated as bidi, keyed by GroupAndPropertyIdentifier and matched against each
		/// response's GUID. The boot reply builds it and BuildSubscribeRequests adds to it.
		/// </summary>
		private Dictionary<string, PICLProperty> _bidiProperties;
		/// <summary>
		/// Outstanding ad hoc marker properties keyed as "componentId:propertyId". An entry is
		/// removed once a response carrying that key arrives, and every access locks on the
		/// dictionary itself.
		/// </summary>
		private Dictionary<string, PICLProperty> _activePrivatePiclRequests;
		/// <summary>
		/// True when the boot reply led to a subscribe-all request rather than an explicit property
		/// list.
		/// </summary>
		internal bool IsSubscribedToAllCurrentAndNewProperties { get; private set; }

		public string PrinterSerialNumber { get; set; }

		/// <summary>
		/// When set, this receives the response batches tied to private requests; otherwise those
		/// batches go to the bidi update callback.
		/// </summary>
		public DetachableCallback<List<PropertyGetResponse>> OnPrivatePiclRequestAction;

		public int? DotsPerInch { get; set; }
		public int? PostPrintAccessoryType { get; set; }

		public string FirmwareVersionNumber { get; set; }
		
		/// <summary>
		/// Shared by all instances and resolved from the DI container by the first constructor
		/// call. It is used to check whether a reported Y number is already known.
		/// </summary>
		private static PartsDatabase? _partsDatabase;

		/// <summary>
		/// When true, subscriptions name each bidi property instead of asking for all current and
		/// new ones. The boot reply can turn this on, but nothing here turns it off.
		/// </summary>
		private bool _lightweightConnection = false;
		
		public bool RequiresConnectBeforeWrite => false;

		/// <summary>
		/// Each embedded property list is loaded once per process and then cached by its
		/// Get...Properties loader.
		/// </summary>
		private static Lazy<PICLProperties> _piclBootProperties;
		private static Lazy<PICLProperties> _perMainAndAppsPiclBidiProperties;
		private static Lazy<PICLProperties> _mainEditorPiclBidiProperties;

		/// <summary>
		/// Takes the second comma-separated part of the assembly-qualified name, which is the
		/// assembly's simple name and prefixes the resource names below. For example,
		/// "N.IPacketManager, Asm, Version=..." yields "Asm".
		/// </summary>
		private static string? _assemblyName = typeof(IPacketManager).AssemblyQualifiedName?.Split(',')[1].Trim();
		private static readonly string _piclBootPropertiesResourceName = $"{_assemblyName}.PropertyDBs.PICLBootProperties.json";
		private static readonly string _mainEditorBidiPropertiesResourceName = $"{_assemblyName}.PropertyDBs.MainEditor.PICLBidiProperties.json";
		private static readonly string _perMainAndAppsBidiPropertiesResourceName = $"{_assemblyName}.PropertyDBs.PerMainAndApps.PICLBidiProperties.json";
		/// <summary>
		/// Released when a file-delete response arrives in DispatchPacket, whatever the delete's
		/// result.
		/// </summary>
		public SemaphoreSlim OnRequestDoneSemaphore;
		public string BluetoothVersionNumber { get; set; }
		public string WiFiVersionNumber { get; set; }
		public string YBFileVersionNumber { get; set; }

		/// <summary>
		/// Archived analytics file names. GetUploadAnalyticsFileCommand takes and removes the first
		/// one when it is called without a name.
		/// </summary>
		public List<string> AnalyticsArchivedFiles { get; set; }

		public PiclPacketManager(Action<List<PropertyGetResponse>> updateBidiPropertiesAction, Action<List<PropertyGetResponse>> updatePrintQueuePropertiesAction, bool lightweightConnection, string driverName)
		{
			_lightweightConnection = lightweightConnection;
			_updateBidiPropertiesAction = updateBidiPropertiesAction;
			_updatePrintQueuePropertiesAction = updatePrintQueuePropertiesAction;
			_activePrivatePiclRequests = new Dictionary<string, PICLProperty>();
			DriverName = driverName;

			if (_partsDatabase == null)
				_partsDatabase = DI.Container.GetInstance<PartsDatabase>();
		}

		public byte[] GetBootPacket()
		{
			// Rebuilt when not yet built or when empty, so a boot list that produced no requests
			// is retried on the next call.
			if (_bootRequests == null ||
				_bootRequests.Count == 0)
			{
				PICLProperties piclBootProperties = GetPiclBootProperties();
				_bootRequests = GenerateGetRequests(piclBootProperties);
			}

			JSONPICLObject jsonPiclObject = new JSONPICLObject {PropertyGetRequests = _bootRequests};
			return BuildJsonPacket(jsonPiclObject);
		}

		/// <summary>
		/// Returns null because this manager builds no store command.
		/// </summary>
		public byte[]? GetStoreCommand()
		{
			return null;
		}

		public byte[] GetSubscribeRequests(byte[] bootResponsePacket)
		{
			return ParseBootPropertiesAndBuildSubscribeRequests(bootResponsePacket, true);
		}

		public IEnumerable<PropertyGetRequest> GetPartDefinitionPropertyRequests()
		{
			// Lists the substrate properties of a part definition, including four areas with seven
			// fields each. They are sent through a private request when a reported Y number is
			// missing from the parts database.
			PICLProperty[] piclProperties = 
			{
				Constants.PICLProperties.SubstratePartNumber,
				Constants.PICLProperties.SubstrateYNumber,
				Constants.PICLProperties.SubstrateIsPrePrinted,
				Constants.PICLProperties.SubstrateHeight,
				Constants.PICLProperties.SubstrateWidth,
				Constants.PICLProperties.SubstratePartsAcross,
				Constants.PICLProperties.SubstrateVerticalGap,
				Constants.PICLProperties.SubstrateHorizontalGap,
				Constants.PICLProperties.SubstrateLinerWidth,
				Constants.PICLProperties.SubstrateIsDieCut,
				Constants.PICLProperties.SubstrateIsContinuous,
				Constants.PICLProperties.SubstrateIsGapSensed,
				Constants.PICLProperties.SubstrateIsEdgeNotched,
				Constants.PICLProperties.SubstrateNumberOfAreas,
				Constants.PICLProperties.SubstrateIsInvalid,
				Constants.PICLProperties.SubstrateArea0Width,
				Constants.PICLProperties.SubstrateArea0Height,
				Constants.PICLProperties.SubstrateArea0HorizontalOffset,
				Constants.PICLProperties.SubstrateArea0IsPrintable,
				Constants.PICLProperties.SubstrateArea0Rotation,
				Constants.PICLProperties.SubstrateArea0VerticalOffset,
				Constants.PICLProperties.SubstrateArea0Shape,
				Constants.PICLProperties.SubstrateArea1Width,
				Constants.PICLProperties.SubstrateArea1Height,
				Constants.PICLProperties.SubstrateArea1HorizontalOffset,
				Constants.PICLProperties.SubstrateArea1IsPrintable,
				Constants.PICLProperties.SubstrateArea1Rotation,
				Constants.PICLProperties.SubstrateArea1VerticalOffset,
				Constants.PICLProperties.SubstrateArea1Shape,
				Constants.PICLProperties.SubstrateArea2Width,
				Constants.PICLProperties.SubstrateArea2Height,
				Constants.PICLProperties.SubstrateArea2HorizontalOffset,
				Constants.PICLProperties.SubstrateArea2IsPrintable,
				Constants.PICLProperties.SubstrateArea2Rotation,
				Constants.PICLProperties.SubstrateArea2VerticalOffset,
				Constants.PICLProperties.SubstrateArea2Shape,
				Constants.PICLProperties.SubstrateArea3Width,
				Constants.PICLProperties.SubstrateArea3Height,
				Constants.PICLProperties.SubstrateArea3HorizontalOffset,
				Constants.PICLProperties.SubstrateArea3IsPrintable,
				Constants.PICLProperties.SubstrateArea3Rotation,
				Constants.PICLProperties.SubstrateArea3VerticalOffset,
				Constants.PICLProperties.SubstrateArea3Shape
			};
			return GenerateGetRequests(new PICLProperties(piclProperties));
		}

		public IEnumerable<PropertyGetRequest> GetAllJobsGroupRequests()
		{
			PICLProperties piclProperties = new PICLProperties(new[] { Constants.PICLProperties.AllJobsGroup });
			return GenerateGetRequests(piclProperties);
		}

		public List<byte[]>? DispatchPacket(byte[] bytes, out int? size)
		{
			// size stays null except for an upload in progress, where it carries the announced
			// file size.
			size = null;
			// The first 16 bytes select the handler below.
			ParseData(bytes, out byte[] guidBytes, out byte[] dataBytes);
			
			if (guidBytes.SequenceEqual(PacketIdentiferGUID.JSONIdentifierGUID))
			{
				JSONPICLObject jsonPiclObject = JSONPICLObject.DeserializeFromJson(dataBytes);
				return DispatchJsonPiclObject(jsonPiclObject);
			}
			
			if (guidBytes.SequenceEqual(PacketIdentiferGUID.JSONFileTransferGUID))
			{
				JSONPICLFileObject jsonPiclFileObject = JSONPICLFileObject.DeserializeFromJson(dataBytes);
				if (jsonPiclFileObject.FileUploadResponse.ServiceResult == "Uploading")
				{
					size = (int)jsonPiclFileObject.FileUploadResponse.FileSize;
				}
				else if (jsonPiclFileObject.FileDeleteResponse != null)
				{
					// Released before the result is checked, so a waiter resumes on both success
					// and failure.
					OnRequestDoneSemaphore?.Release();
					if (jsonPiclFileObject.FileDeleteResponse.ServiceResult != "Successful")
					{
						ProxyLogger.Instance.Warn(GetType(), "Error: " + jsonPiclFileObject.FileDeleteResponse.ServiceResult + " deleting Analytics log file on printer");
					}
				}

				// File-transfer replies never produce follow-up packets.
				return null;
			}

			// Neither GUID matched, so the whole packet, header included, is deserialized as JSON.
			JSONPICLObject piclObject = CymeNia.Common.Framework.JsonDataContractBase<JSONPICLObject>.DeserializeFromJson(bytes);
			return DispatchJsonPiclObject(piclObject);
		}

		public void SendHeartbeat()
		{
			// The boot get-requests double as the heartbeat, which is queued rather than returned.
			EnqueuePiclPacket(GetBootPacket());
		}

		/// <summary>
		/// Builds an ad hoc request whose property name, component id and property id are fresh
		/// random lowercase GUIDs, so each marker key is unique. FilterPropertyResponses uses the
		/// marker's answer to tie the whole reply batch to this request. For example,
		/// part-definition requests plus marker "c:p" form one packet, and the reply carrying GUID
		/// "c:p" sends every response in that reply to the private handler.
		/// </summary>
		public void GeneratePrivatePropertyRequest(IEnumerable<PropertyGetRequest> includedGetRequests, out byte[] requestBytes, out PICLProperty adHocProperty)
		{
			string propertyName = Guid.NewGuid().ToString().ToLowerInvariant();
			string componentId = Guid.NewGuid().ToString().ToLowerInvariant();
			string propertyId = Guid.NewGuid().ToString().ToLowerInvariant();

			adHocProperty = new PICLProperty("ad hoc property", propertyName, componentId, propertyId, false);
			lock (_activePrivatePiclRequests)
			{
				_activePrivatePiclRequests.Add($"{componentId}:{propertyId}", adHocProperty);
			}

			PropertyGetRequest propertyGetRequest = new PropertyGetRequest(propertyName, $"{componentId}:{propertyId}");
			List<PropertyGetRequest> propertyRequests = new List<PropertyGetRequest> { propertyGetRequest };

			// Null is allowed and yields a packet holding only the marker request.
			if (includedGetRequests != null)
			{
				propertyRequests.AddRange(includedGetRequests);
			}

			JSONPICLObject jsonPiclObject = new JSONPICLObject { PropertyGetRequests = propertyRequests };
			requestBytes = BuildJsonPacket(jsonPiclObject);
		}

		/// <summary>
		/// Registers the properties as bidi first, so their later updates pass the filter in
		/// DispatchJsonPiclObject. Identifiers already present keep their existing entry.
		/// </summary>
		public byte[] BuildSubscribeRequests(PICLProperties subscriptionProperties)
		{
			foreach (PICLProperty piclProperty in subscriptionProperties.PropertyArray)
			{
				if (!_bidiProperties.ContainsKey(piclProperty.GroupAndPropertyIdentifier))
					_bidiProperties.Add(piclProperty.GroupAndPropertyIdentifier, piclProperty);
			}
            
			JSONPICLObject jsonPiclObject = new JSONPICLObject();
			List<PropertyGetRequest> subscribeRequests = GenerateGetRequests(subscriptionProperties);
			jsonPiclObject.PropertySubscribeRequests = subscribeRequests;

			return BuildJsonPacket(jsonPiclObject);
		}

		public byte[] GetNextOutputPacket(TaskCompletionSource<bool> taskCompletionSourceForDisconnect)
		{
			// Waits for whichever comes first, a queued packet or the disconnect signal. Index 0
			// is the semaphore; any other result returns null, meaning disconnect.
			Task taskWaitForSemaphore = _outputPacketQueueSemaphore.WaitAsync();
			int result = Task.WaitAny(taskWaitForSemaphore, taskCompletionSourceForDisconnect.Task);
			if (result == 0)
			{
				lock (_outputPacketQueue)
				{
					return _outputPacketQueue.Dequeue();
				}
			}
			else
			{
				return null;
			}
		}

		public void EnqueuePiclPacket(byte[] packet)
		{
			lock (_outputPacketQueue)
			{
				_outputPacketQueue.Enqueue(packet);
				// Release follows Enqueue, so a woken reader always finds the packet in the queue.
				_outputPacketQueueSemaphore.Release();
			}
		}

		/// <summary>
		/// Applies one reply's property responses and returns follow-up packets (private requests
		/// or job subscriptions) for the caller to send. It returns an empty list, never null, when
		/// there are no responses or nothing to follow up.
		/// </summary>
		private List<byte[]> DispatchJsonPiclObject(JSONPICLObject jsonPiclObject)
		{
			List<byte[]> responses = new List<byte[]>();
			if (jsonPiclObject == null ||
				jsonPiclObject.PropertyGetResponses == null)
			{
				return responses;
			}
			
			// One response can land in more than one group, for example a spooler property that is
			// also registered as bidi.
			FilterPropertyResponses(jsonPiclObject.PropertyGetResponses,
									out List<PropertyGetResponse> bidiGetResponses,
									out List<PropertyGetResponse> printQueueGetResponses,
									out List<PropertyGetResponse> privatePiclResponses);
			
			// Follow-ups for bidi values are built only when a bidi callback exists.
			if (bidiGetResponses.Count > 0 &&
				_updateBidiPropertiesAction != null)
			{
				foreach (PropertyGetResponse propertyGetResponse in bidiGetResponses)
				{
					// A change in the total of queued jobs triggers a private request for the
					// whole job group.
					if (propertyGetResponse.EqualTo(Constants.PICLProperties.TotalJobsQueued))
					{
						GeneratePrivatePropertyRequest(GetAllJobsGroupRequests(), out byte[] requestBytes, out PICLProperty _);
						responses.Add(requestBytes);
					}
					if (propertyGetResponse.EqualTo(Constants.PICLProperties.SubstrateYNumber))
					{
						// Leading Y or y characters are dropped before the lookup: "Y1234" becomes
						// "1234" and "yY12" becomes "12".
						string yNumber = propertyGetResponse.Value.TrimStart('Y', 'y');
						// The substrate definition is requested only when the database has no part
						// for that number.
						if (_partsDatabase.GetLabelPartByYNumber(yNumber, true) == null)
						{
							GeneratePrivatePropertyRequest(GetPartDefinitionPropertyRequests(), out byte[] requestBytes, out PICLProperty _);
							responses.Add(requestBytes);

						}

					}
				}
				// The callback runs after the scan and receives every bidi response, including
				// those that triggered requests.
				_updateBidiPropertiesAction(bidiGetResponses);
			}

			if (printQueueGetResponses.Count > 0 &&
				_updatePrintQueuePropertiesAction != null)
			{
				foreach (PropertyGetResponse propertyGetResponse in printQueueGetResponses)
				{
					// Subscribe to each new job's properties
					if (propertyGetResponse.GetPropertyNameId().StartsWith("Job ", StringComparison.InvariantCultureIgnoreCase))
					{
						List<PICLProperty> properties = new List<PICLProperty>();
						// Each job gets five properties, all under the print spooler component and
						// keyed by the job's name id.
						PICLProperty property = new PICLProperty("External Job Status", Constants.PICLComponentIds.PrintSpooler, propertyGetResponse.GetPropertyNameId(), Constants.PICLPropertyIds.ExternalJobStatus, true);
						properties.Add(property);
						property = new PICLProperty("Job ID", Constants.PICLComponentIds.PrintSpooler, propertyGetResponse.GetPropertyNameId(), Constants.PICLPropertyIds.JobId, true);
						properties.Add(property);
						property = new PICLProperty("Job Name", Constants.PICLComponentIds.PrintSpooler, propertyGetResponse.GetPropertyNameId(), Constants.PICLPropertyIds.JobName, true);
						properties.Add(property);
						property = new PICLProperty("Job Time", Constants.PICLComponentIds.PrintSpooler, propertyGetResponse.GetPropertyNameId(), Constants.PICLPropertyIds.JobTime, true);
						properties.Add(property);
						property = new PICLProperty("Job Number of Pages", Constants.PICLComponentIds.PrintSpooler, propertyGetResponse.GetPropertyNameId(), Constants.PICLPropertyIds.JobNumberOfPages, true);
						properties.Add(property);
						
						PICLProperties jobProperties = new PICLProperties(properties.ToArray());
						// BuildSubscribeRequests also adds these properties to the bidi lookup, so
						// the job's later updates are dispatched as bidi too.
						responses.Add(BuildSubscribeRequests(jobProperties));
					}
				}
				_updatePrintQueuePropertiesAction(printQueueGetResponses);
			}

			if (privatePiclResponses.Count > 0)
			{
				if (OnPrivatePiclRequestAction != null)
				{
					OnPrivatePiclRequestAction.Execute(privatePiclResponses);		
				}
				else
				{
					// With no private handler set, the batch is handed to the bidi callback
					// instead.
					_updateBidiPropertiesAction(privatePiclResponses);
				}
			}

			return responses;
		}

		/// <summary>
		/// Splits a framed packet into bytes 0-15 (GUID), bytes 16-19 (length field, not read here)
		/// and the rest (payload). A 120-byte packet yields a 100-byte payload whatever the length
		/// field says, and a packet under 20 bytes makes the first BlockCopy throw.
		/// </summary>
		private void ParseData(byte[] packet, out byte[] guidBytes, out byte[] dataBytes)
		{
			byte[] headerBytes = new byte[20]; // GUID + length
			Buffer.BlockCopy(packet, 0, headerBytes, 0, headerBytes.Length);

			guidBytes = new byte[16];
			Buffer.BlockCopy(headerBytes, 0, guidBytes, 0, guidBytes.Length);

			int dataLength = packet.Length - headerBytes.Length;

			dataBytes = new byte[dataLength];
			Buffer.BlockCopy(packet, headerBytes.Length, dataBytes, 0, dataLength);
		}

		/// <summary>
		/// Reads the boot reply to record firmware, serial, DPI and accessory values, picks the
		/// bidi property set from the driver name, and builds the subscription packet. If the reply
		/// repeats a property, the later response overwrites the earlier value.
		/// </summary>
		public byte[] ParseBootPropertiesAndBuildSubscribeRequests(byte[] incomingPiclPacket, bool stripHeader)
		{
			JSONPICLObject jsonPiclObject = JSONPICLObject.DeserializeFromJson(incomingPiclPacket, stripHeader);
			PICLProperties piclBidiProperties = null;
			bool? isVersion1064 = null;
			foreach (PropertyGetResponse propertyGetResponse in jsonPiclObject?.PropertyGetResponses)
			{
				if (propertyGetResponse.EqualTo(Constants.PICLProperties.FirmwareDriverName))
				{
					// "S3700" selects the main-editor property list; any other driver name selects
					// the per-main-and-apps list.
					switch (propertyGetResponse.Value)
					{
						case "S3700":
							piclBidiProperties = GetMainEditorPiclBidiProperties();
							break;
						default:
							piclBidiProperties = GetPerMainAndAppsPiclBidiProperties();
							break;
					}
				}

				if (propertyGetResponse.EqualTo(Constants.PICLProperties.FirmwareVersion))
				{
					int? firmwareSubVersion = null;
					FirmwareVersionNumber = propertyGetResponse.Value;
					// Only the last dot-separated part is compared. "2.1.106434" gives 106434,
					// which meets the threshold; "2.1.106433" or a non-numeric tail does not.
					var last = FirmwareVersionNumber.Split('.').LastOrDefault();
					if (Int32.TryParse(last, out var result))
					{
						firmwareSubVersion = result;
					}
					// isVersion1064 is only ever set to true, so HasValue below means the
					// threshold was met.
					if (firmwareSubVersion.HasValue && firmwareSubVersion >= 106434)
						isVersion1064 = true;
				
				}

				if (propertyGetResponse.EqualTo(Constants.PICLProperties.PrinterSerialNumber))
				{
					PrinterSerialNumber = propertyGetResponse.Value;
				}

				if (propertyGetResponse.EqualTo(Constants.PICLProperties.DotsPerInch))
				{
					// An unparsable value leaves the previous setting unchanged.
					if (Int32.TryParse(propertyGetResponse.Value, out Int32 result))
						DotsPerInch = result;
				}

				if (propertyGetResponse.EqualTo(Constants.PICLProperties.PostPrintAccessoryType))
				{
					if (Int32.TryParse(propertyGetResponse.Value, out Int32 result))
						PostPrintAccessoryType = result;
				}
			}

			if (isVersion1064.HasValue)
			{
				// Firmware at or above the threshold forces an explicit subscription list even
				// when the constructor asked for a full subscription.
				_lightweightConnection = true;
			}

			// Create our O(1) lookup 
			if (piclBidiProperties != null)
			{
				// Only entries flagged as bidi enter the lookup, and Add throws if the list
				// repeats an identifier among them.
				var bidiProperties = piclBidiProperties.PropertyArray.Where(x => x.IsBidiProperty).ToList();

				// The lookup is replaced only when a driver name was reported; otherwise the
				// previous lookup stays.
				_bidiProperties = new Dictionary<string, PICLProperty>();
				foreach (PICLProperty bidiProperty in bidiProperties)
				{
					_bidiProperties.Add(bidiProperty.GroupAndPropertyIdentifier, bidiProperty);
				}
			}

			JSONPICLObject jsonPiclObjectToSend = new JSONPICLObject();
			// Lightweight mode subscribes to the chosen bidi list by name; otherwise one flag asks
			// for all current and new properties.
			if (_lightweightConnection)
			{
				List<PropertyGetRequest>? subscribeRequests = GenerateGetRequests(piclBidiProperties);
				jsonPiclObjectToSend.PropertySubscribeRequests = subscribeRequests;

				IsSubscribedToAllCurrentAndNewProperties = false;
			}
			else
			{
				jsonPiclObjectToSend.SubscribeAllCurrentAndNewProperties = true;
				IsSubscribedToAllCurrentAndNewProperties = true;
			}

			return BuildJsonPacket(jsonPiclObjectToSend);
		}

		/// <summary>
		/// Loads the embedded per-main-and-apps list. The Lazy is recreated until one has produced
		/// a value; after that, the value is reused by every instance, even null when the resource
		/// was missing.
		/// </summary>
		private static PICLProperties GetPerMainAndAppsPiclBidiProperties()
		{
			if (_perMainAndAppsPiclBidiProperties == null || !_perMainAndAppsPiclBidiProperties.IsValueCreated)
			{
				_perMainAndAppsPiclBidiProperties = new Lazy<PICLProperties>(() =>
				{
					var assembly = typeof(IPacketManager).GetTypeInfo().Assembly;
					
					using (Stream? resource = assembly.GetManifestResourceStream(_perMainAndAppsBidiPropertiesResourceName))
					{
						if (resource != null)
						{
							byte[] resourceBytes = new byte[resource.Length];
							resource.Read(resourceBytes, 0, resourceBytes.Length);
							return PICLProperties.Deserialize(resourceBytes);
						}
					}
					return null;
				});
			}
			
			return _perMainAndAppsPiclBidiProperties.Value;
		}

		/// <summary>
		/// Uses the same loading and caching pattern for the main-editor list.
		/// </summary>
		private static PICLProperties GetMainEditorPiclBidiProperties()
		{
			if (_mainEditorPiclBidiProperties == null || !_mainEditorPiclBidiProperties.IsValueCreated)
			{
				_mainEditorPiclBidiProperties = new Lazy<PICLProperties>(() =>
				{
					var assembly = typeof(IPacketManager).GetTypeInfo().Assembly;
					
					using (Stream? resource = assembly.GetManifestResourceStream(_mainEditorBidiPropertiesResourceName))
					{
						if (resource != null)
						{
							byte[] resourceBytes = new byte[resource.Length];
							resource.Read(resourceBytes, 0, resourceBytes.Length);
							return PICLProperties.Deserialize(resourceBytes);
						}
					}
					return null;
				});
			}
			
			return _mainEditorPiclBidiProperties.Value;
		}

		/// <summary>
		/// Uses the same loading and caching pattern for the boot property list used by
		/// GetBootPacket.
		/// </summary>
		private static PICLProperties GetPiclBootProperties()
		{
			if (_piclBootProperties == null || !_piclBootProperties.IsValueCreated)
			{
				_piclBootProperties = new Lazy<PICLProperties>(() =>
				{
					var assembly = typeof(IPacketManager).GetTypeInfo().Assembly;
					
					using (Stream? resource = assembly.GetManifestResourceStream(_piclBootPropertiesResourceName))
					{
						if (resource != null)
						{
							byte[] resourceBytes = new byte[resource.Length];
							resource.Read(resourceBytes, 0, resourceBytes.Length);
							return PICLProperties.Deserialize(resourceBytes);
						}
					}
					return null;
				});
			}
			
			return _piclBootProperties.Value;
		}

		/// <summary>
		/// Sorts responses into three lists: bidi by GUID in _bidiProperties, spooler by component
		/// id, and private by GUID in the marker table. A marker match removes its entry, so a
		/// repeated reply is not routed twice. It adds the entire batch, not only the marker, and
		/// each marker matched in one batch appends the batch again.
		/// </summary>
		private void FilterPropertyResponses(List<PropertyGetResponse> getResponses, out List<PropertyGetResponse> bidiGetResponses, out List<PropertyGetResponse> printQueueGetResponses, out List<PropertyGetResponse> privatePiclResponses)
		{
			bidiGetResponses = new List<PropertyGetResponse>();
			printQueueGetResponses = new List<PropertyGetResponse>();
			privatePiclResponses = new List<PropertyGetResponse>();
			
			foreach (PropertyGetResponse propertyGetResponse in getResponses)
			{
				if (_bidiProperties.TryGetValue(propertyGetResponse.GUID, out PICLProperty _))
				{
					bidiGetResponses.Add(propertyGetResponse);
				}

				if (propertyGetResponse.Component == Constants.PICLComponentIds.PrintSpooler)
				{
					printQueueGetResponses.Add(propertyGetResponse);
				}

				lock (_activePrivatePiclRequests)
				{
					if (_activePrivatePiclRequests.TryGetValue(propertyGetResponse.GUID, out PICLProperty _))
					{
						_activePrivatePiclRequests.Remove(propertyGetResponse.GUID);
						privatePiclResponses.AddRange(getResponses);
					}
				}
			}
		}

		/// <summary>
		/// Makes one request per property, carrying its component and group-and-property
		/// identifier. The same list shape serves both get and subscribe requests.
		/// </summary>
		private static List<PropertyGetRequest> GenerateGetRequests(PICLProperties piclProperties)
		{
			List<PropertyGetRequest>? getRequests = new List<PropertyGetRequest>();
			foreach (PICLProperty piclProperty in piclProperties.PropertyArray)
			{
				PropertyGetRequest propertyGetRequest = new PropertyGetRequest
				{
					Component = piclProperty.ComponentIdentifier,
					GUID = piclProperty.GroupAndPropertyIdentifier					
				};
				getRequests.Add(propertyGetRequest);
			}
			return getRequests;
		}

		/// <summary>
		/// Frames the JSON as the 16-byte JSON identifier GUID, then the payload length as four
		/// bytes in BitConverter's machine byte order, then the payload. A 100-byte body gives a
		/// 120-byte packet with 100 stored at offset 16.
		/// </summary>
		private static byte[] BuildJsonPacket(JSONPICLObject jsonPiclObject)
		{
			byte[] jsonBytes = jsonPiclObject.Serialize();

			byte[] packetBytes = new byte[jsonBytes.Length + 20]; // guid + length

			byte[] byteLengthArray = BitConverter.GetBytes(Convert.ToInt32(jsonBytes.Length));

			Buffer.BlockCopy(PacketIdentiferGUID.JSONIdentifierGUID, 0, packetBytes, 0, PacketIdentiferGUID.JSONIdentifierGUID.Length);
			Buffer.BlockCopy(byteLengthArray, 0, packetBytes, 16, 4);
			Buffer.BlockCopy(jsonBytes, 0, packetBytes, 20, jsonBytes.Length);

			return packetBytes;
		}

		/// <summary>
		/// Returns null because this manager builds no lock packet.
		/// </summary>
		public byte[] GetLockPacket()
		{
			return null;
		}

		/// <summary>
		/// When no name is given, the first archived file is taken, removed from
		/// AnalyticsArchivedFiles, and its file name appended to filePath for the caller. For
		/// example, filePath "logs" with archived "/Store/Analytics/a.lz4" becomes "logs" plus
		/// "a.lz4" joined by the platform separator. Returns null when there is nothing to upload.
		/// </summary>
		public byte[]? GetUploadAnalyticsFileCommand(ref string filePath, string analyticsFileName = null)
		{
			if (analyticsFileName == null && AnalyticsArchivedFiles?.Count > 0)
			{
				analyticsFileName = AnalyticsArchivedFiles?.First();
				AnalyticsArchivedFiles?.Remove(analyticsFileName);
				filePath = Path.Combine(filePath, Path.GetFileName(analyticsFileName));
			}

			if (analyticsFileName == null)
				return null;

			JSONPICLFileObject jsonPiclFileObject = new JSONPICLFileObject();
			jsonPiclFileObject.FileUploadRequest = new FileUploadRequestStructure
			{
				FileName = analyticsFileName,
				LockFile = analyticsFileName.EndsWith(".lz4")
			};
			// File-transfer requests are framed by the file object's own export, not by
			// BuildJsonPacket.
			return jsonPiclFileObject.ExportDataFileTransfer();
		}

		/// <summary>
		/// The delete response to this request releases OnRequestDoneSemaphore in DispatchPacket.
		/// </summary>
		public byte[] GetDeleteAnalyticsFileCommand(string analyticsFileName)
		{
			if (analyticsFileName == null)
				return null;
			
			JSONPICLFileObject jsonPiclFileObject = new JSONPICLFileObject();
			jsonPiclFileObject.FileDeleteRequest = new FileDeleteRequestStructure(analyticsFileName);
			return jsonPiclFileObject.ExportDataFileTransfer();
		}

		public byte[] GetDirectoryBrowseCommand(string location)
		{
			JSONPICLFileObject jsonPiclFileObject = new JSONPICLFileObject();
			jsonPiclFileObject.DirectoryBrowseRequest = new DirectoryBrowseRequestStructure(location);
			return jsonPiclFileObject.ExportDataFileTransfer();
		}

		public byte[] GetAnalyticsDirectoryBrowsePacket()
		{
			// Browses the fixed analytics store location.
			return GetDirectoryBrowseCommand("/Store/Analytics");
		}
	}
}
