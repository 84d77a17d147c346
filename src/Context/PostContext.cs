using System;

namespace SharePint.Context
{
    /// <summary>
    /// The second database context Manager CourseController.9 opens around its actions; nothing is
    /// read from or written to it, so it holds no entity sets.
    /// </summary>
    public class PostContext : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
