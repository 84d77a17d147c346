/*
 * Records one purchase for a user, with school, college and profession ids, a start and end time,
 * and a payment state.
 */
using System;

namespace SharePint.Context
{
   public class web_user_buyvip
    {
            public int id { get; set; }
            public int userId { get; set; }
            /// <summary>
            /// An int, so only whole amounts fit, unlike the decimal money fields in other records.
            /// </summary>
            public int money { get; set; }
            public int schoolId { get; set; }
            public int collegeId { get; set; }
            public int professionId { get; set; }
            public DateTime startTime { get; set; }
            public DateTime endTime { get; set; }
            public DateTime creatTime { get; set; }
            public int payState { get; set; }
            /// <summary>
            /// Non-nullable, so an unpaid row still has a value here: DateTime.MinValue if it was
            /// never set.
            /// </summary>
            public DateTime payTime { get; set; }
            public string orderNo { get; set; }
    }
}
