/*
 * Holds the state of one read or write pass over a design: the schema version, one instance of
 * each store, an ID-keyed registry of entities already read, and callbacks waiting for entities
 * that were referenced before they were read. Adding an entity runs that entity's pending
 * callbacks and then drops them. The serializer rejects a file whose pass ends with callbacks left
 * over.
 */
using System.Collections.Generic;
using System;

namespace CymeNia.UDF
{
	public class UdfSerializationContext
	{
		public int UdfSchemaVersion
		{
			get;
			set;
		}

        internal FileIndex FileIndex { get; private set; }
        internal DesignStore DesignStore { get; private set; }
        internal RegionStore RegionStore { get; private set; }
        internal LabelStore LabelStore { get; private set; }
        internal PagePropertiesStore PagePropertiesStore { get; private set; }
        internal ObjectStore ObjectStore { get; private set; }
        internal AppDataStore AppDataStore { get; private set; }

		Dictionary<Guid, EntityBase> m_entityList = new Dictionary<Guid, EntityBase>();
		Dictionary<Guid, List<System.Action<EntityBase>>> m_deserializationCallbacks = new Dictionary<Guid, List<Action<EntityBase>>>();

		public UdfSerializationContext()
		{
			this.FileIndex = new FileIndex();
			this.DesignStore = new DesignStore();
			this.RegionStore = new RegionStore();
			this.LabelStore = new LabelStore();
			this.PagePropertiesStore = new PagePropertiesStore();
			this.ObjectStore = new ObjectStore();
			this.AppDataStore = new AppDataStore();
		}

		/// <summary>
		/// Throws ArgumentException for an ID that was already added, because m_entityList.Add
		/// rejects duplicate keys.
		/// </summary>
		internal void AddEntity(EntityBase entity)
		{
			m_entityList.Add(entity.ID, entity);

			if(m_deserializationCallbacks.ContainsKey(entity.ID))
			{
				List<Action<EntityBase>> actionList = m_deserializationCallbacks[entity.ID];
				foreach(Action<EntityBase> action in actionList)
				{
					action.Invoke(entity);
				}
				m_deserializationCallbacks.Remove(entity.ID);
			}

		}

		public EntityBase GetEntity(Guid guid)
		{
			if(!m_entityList.ContainsKey(guid))
				return null;
			
			return m_entityList[guid];
			
		}

		/// <summary>
		/// Only queues the callback and never checks entities already added. Callers should
		/// therefore try GetEntity first, since a callback registered for an ID added earlier stays
		/// pending and fails the load.
		/// </summary>
		public void RegisterCallback(Guid entityId, Action<EntityBase> callback)
		{
			if(m_deserializationCallbacks.ContainsKey(entityId))
			{
				List<Action<EntityBase>> actionList = m_deserializationCallbacks[entityId];
				actionList.Add(callback);
			}
			else
			{
				List<Action<EntityBase>> actionList = new List<Action<EntityBase>>();
				actionList.Add(callback);
				m_deserializationCallbacks.Add(entityId,actionList);
			}
			
		}

        internal bool AreAllCallbacksHandled
        {
            get { return m_deserializationCallbacks.Keys.Count == 0; }
        }

        public void WriteChildEntity(EntityBase entity)
        {
            this.ObjectStore.WriteChildEntity(entity);
        }
	}
}
