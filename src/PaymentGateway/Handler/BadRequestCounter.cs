/*
 * Tracks recent bad requests per IP address in Redis as a list of expiry times, one per bad
 * request, and reports how many are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;


using Shared.Helper;

namespace PaymentGateway.Handler
{
    public class BadRequestCounter : IBadRequestCounter
    {
        private readonly IRedisHelper redisHelper;

        public BadRequestCounter(IRedisHelper redis)
        {
            redisHelper = redis;
        }

        /// <summary>
        /// Each call prunes expired entries and adds one expiring 30 minutes later. Example:
        /// entries expiring 10:30 and 10:50, a call at 10:40 drops the first, adds 11:10 and
        /// returns 2.
        /// </summary>
        public int InsertBadRequest(string ipAddress)
        {
            DateTime expirationTime = DateTime.Now.AddMinutes(30);
            List<DateTime> timeList = redisHelper.Get<List<DateTime>>(ipAddress);

            if (timeList == null || timeList.Any() == false)
            {
                timeList = new List<DateTime>();
            }
            else
            {
                timeList.RemoveAll(p => p < DateTime.Now); //remove which is Expired time
            }

            timeList.Add(expirationTime);
            redisHelper.Set(ipAddress, timeList, 30);
            return timeList.Count();
        }

        public int GetBadRequestCount(string ipAddress)
        {
            List<DateTime> timeList = redisHelper.Get<List<DateTime>>(ipAddress);
            return timeList?.Count() ?? 0;
        }
    }
}
