using System;
using System.Linq;
using Garrivo.Reporting.Model;

namespace Garrivo.Reporting.Business.Agents
{
    public static class AgentServerManager
    {
        public static AgentServer GetOrCreateAgentForThisServer(TSLDbContext context, bool createIfMissing)
        {
            return GetOrCreateAgent(context, Environment.MachineName, createIfMissing);
        }

        /// <summary>
        /// The AgentServers row of a server; a missing one is added to the context when createIfMissing,
        /// and the caller's SaveChanges stores it.
        /// </summary>
        public static AgentServer GetOrCreateAgent(TSLDbContext context, string serverName, bool createIfMissing)
        {
            var agent = context.AgentServers.FirstOrDefault(a => a.ServerName == serverName);
            if (agent == null && createIfMissing)
            {
                agent = new AgentServer { ServerName = serverName };
                context.AgentServers.Add(agent);
            }
            return agent;
        }
    }
}
