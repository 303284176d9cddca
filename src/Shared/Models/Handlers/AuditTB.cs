/*
 * One audit row. InsertAuditTrail binds each property by name to an @parameter of its insert, so
 * renaming a property breaks that insert.
 */
using System;

namespace Shared.Models.Handlers
{
    public class AuditTB
    {
        public string UserID { get; set; }
        public string SessionID { get; set; }
        public string IPAddress { get; set; }
        public string PageAccessed { get; set; }
        public DateTime RequestedOn { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public string BodyData { get; set; }
        public string Headers { get; set; }
        public int ThreatScore { get; set; }
    }
}
