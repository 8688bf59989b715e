using System;
using Net.Tortevik.DorneDex.Context.Context.Data;

namespace Net.Tortevik.DorneDex.Messages.Data.Entities
{
	/// <summary>
	/// Tells the subscribers of the context that a stored entity (a job, a destination, the plan,
	/// the profile...) was added, changed or deleted: what happened, the entity as it is now, and
	/// for a change the entity as it was before (default otherwise).
	/// </summary>
	public class EntityChangedEventArgs<T> : EventArgs
	{
		public EntityChangedEventArgs(EntityAction action, T entity)
			: this(action, entity, default(T))
		{
		}

		public EntityChangedEventArgs(EntityAction action, T entity, T oldEntity)
		{
			Action = action;
			Entity = entity;
			OldEntity = oldEntity;
		}

		public EntityAction Action { get; }

		public T Entity { get; }

		public T OldEntity { get; }
	}
}
