/*
 * Records one item a user collected, with a type, optional WordId and AlbumId, a time and a
 * PressId.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_usercollection
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public int CollectionType { get; set; }
        /// <summary>
        /// Both ids are nullable, and the class does not enforce which one is set for a given
        /// CollectionType.
        /// </summary>
        public int? WordId { get; set; }
        public int? AlbumId { get; set; }
        public System.DateTime AddTime { get; set; }
        public int PressId { get; set; }
    }
}
