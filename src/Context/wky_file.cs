/*
 * Plain data row with a UserId, FileName, FileUrl, int FileType and FileClass, and an AddTime; it
 * holds no logic.
 */
using System;

namespace SharePint.Context
{
    public class wky_file
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string FileName { get; set; }
        public string FileUrl { get; set; }
        public int FileType { get; set; }
        public int FileClass { get; set; }
        public DateTime AddTime { get; set; }
    }
}
