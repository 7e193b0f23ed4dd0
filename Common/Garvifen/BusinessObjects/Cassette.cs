/*
 * A bill cassette as the database and the terminal server keep it, and one nominal of its bills.
 */
using System;

namespace Garvifen.BusinessObjects
{
    public class Cassette
    {
        public long Id { get; set; }
        public DateTime TimeInserted { get; set; }
        public DateTime? TimeRemoved { get; set; }
        public int? RemovedBy { get; set; }
    }

    public class CassetteBillInfo
    {
        public int Nominal { get; set; }
        public int Count { get; set; }
    }
}
