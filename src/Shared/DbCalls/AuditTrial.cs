/*
 * Writes one audit row per call through Dapper, binding each @name in the insert to the AuditTB
 * property of the same name.
 */
using Dapper;
using Shared.Helpers;
using Shared.Models.Handlers;

namespace Shared.DbCalls
{
    public interface IAuditTrial
    {
        void InsertAuditTrail(AuditTB audit);
    }

    public class AuditTrial : BaseRepository, IAuditTrial
    {
        /// <summary>
        /// "MySql" names a Web.config connection string, which BaseRepository reads.
        /// </summary>
        public AuditTrial() : base("MySql")
        {
        }

        public void InsertAuditTrail(AuditTB audit)
        {
            // Connect opens the connection, and the using block closes it after the single insert.
            using (var connection = Connect())
            {
                connection.Execute("INSERT INTO AuditTB (UserID, SessionID, IPAddress, PageAccessed, RequestedOn, ControllerName, ActionName, BodyData, Headers, ThreatScore) " +
                    "VALUES (@UserID, @SessionID, @IPAddress, @PageAccessed, @RequestedOn, @ControllerName, @ActionName, @BodyData, @Headers, @ThreatScore)", audit);
            }
        }
    }
}
