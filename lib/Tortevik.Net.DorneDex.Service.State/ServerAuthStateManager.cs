using System;
using System.Linq;
using Tortevik.Net.DorneDex.Service.State.States;
using Tortevik.SqlServerMeta;

namespace Tortevik.Net.DorneDex.Service.State
{
    /// <summary>
    /// Keeps the ServerAuthState file. Unlike the plain manager, EditState hands the editor a new
    /// empty state when none was saved yet, so an editor may add to the lists at once.
    /// </summary>
    public class ServerAuthStateManager : StateManager<ServerAuthState>
    {
        public ServerAuthStateManager(string filePath)
            : base(filePath)
        {
        }

        /// <summary>
        /// The container kept for this authentication id and server type, or null when there is none.
        /// </summary>
        public ServerAuthState.ServerAuthContainer IsContainer(long id, ServerType type)
        {
            return StateObject?.LazyUpdateAuthContainers?.FirstOrDefault(c => c.Id == id && c.Type == type);
        }

        public new ServerAuthState EditState(Func<ServerAuthState, ServerAuthState> edit)
        {
            if (edit == null) throw new ArgumentNullException(nameof(edit));
            return base.EditState(state => edit(state ?? new ServerAuthState()));
        }
    }
}
