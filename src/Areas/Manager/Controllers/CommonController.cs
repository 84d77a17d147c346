/*
 * Plain data classes form a three-level tree: a school holds colleges, each college holds
 * professions, and every level carries an integer id and a name.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    public class SchoolInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Starts null, since nothing here creates the list.
        /// </summary>
        public List<CollegeInfo> colleges { get; set; }
    }

    public class CollegeInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Also starts null until a caller assigns it.
        /// </summary>
        public List<ProfessionInfo> professions { get; set; }
    }

    public class ProfessionInfo
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
