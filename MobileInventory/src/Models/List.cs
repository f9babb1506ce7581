/*
 * SQLite row for a list with title, date, optional user and type, stock change, storage, and
 * export and deleted flags. Preserve keeps all members from being stripped by the linker, since
 * sqlite-net maps properties by reflection.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace MobileInventory.Models
{
    [Preserve(AllMembers = true)]
    public class List
    {
        [PrimaryKey, AutoIncrement]
        public int ListId { get; set; }
        public string Title { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public int StockChange { get; set; }
        public bool IsExported { get; set; }
        public string Note { get; set; }
        public int? TypeId { get; set; }
        public int StorageId { get; set; }
        public bool IsDeleted { get; set; }
    }
}
