/*
 * Immutable description of a device folder: its device kind, an update-time string and a start/end
 * pair. The nested comparer treats two folders as equal when device and update time match,
 * ignoring Start and End, e.g. for Distinct or a HashSet.
 */
using System.Collections.Generic;

namespace BriveLix.Models
{
	public class Folder
	{
		public Folder(ConnectionHelper.DeviceEnum device, string updateTime, int start, int end)
		{
			Device     = device;
			UpdateTime = updateTime;
			Start      = start;
			End        = end;
		}
		public class Comparer : IEqualityComparer<Folder>
		{
			public bool Equals(Folder x, Folder y)
			{
				return x.Device == y.Device && x.UpdateTime == y.UpdateTime;
			}

			public int GetHashCode(Folder obj)
			{
				// XOR of the two hashes matches the fields Equals compares; a null UpdateTime
				// throws NullReferenceException here.
				return obj.Device.GetHashCode() ^ obj.UpdateTime.GetHashCode();
			}
		}

		public ConnectionHelper.DeviceEnum Device { get; }

		public string UpdateTime { get; }

		public int Start { get; }

		public int End { get; }
	}
}
