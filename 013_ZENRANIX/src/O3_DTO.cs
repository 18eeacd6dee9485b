/*
 * Holds a five-period measurement schedule as plain data objects with value equality.
 * ABPM_5ScheduleObj owns five ABPMObj periods plus a pressure value and a flag. Its Equals
 * compares each period through ABPMObj's == operator, which handles null and then calls
 * ABPMObj.Equals field by field. Both classes hash an anonymous type built from the same members
 * their Equals compares, so equal objects give equal hashes, and the hash changes whenever a
 * property is set.
 */
using System;
namespace ZENRANIX
{
	public class  ABPM_5ScheduleObj
	{
		public ABPMObj ABPM_period_1 { get; set; }
		public ABPMObj ABPM_period_2 { get; set; }
		public ABPMObj ABPM_period_3{ get; set; }
		public ABPMObj ABPM_period_4 { get; set; }
		public ABPMObj ABPM_period_5 { get; set; }
		public int HI_infPressure { get; set; }
		public bool SW_checkhide { get; set; }
		/// <summary>
		/// Each period starts as start 0, end 0 and interval 0, not silent and not disabled, so a
		/// fresh schedule holds no null periods; a setter can still assign null, which the ==
		/// operators accept.
		/// </summary>
		public ABPM_5ScheduleObj()
		{
			ABPM_period_1 = new ABPMObj(0, 0, 0, false);
			ABPM_period_2 = new ABPMObj(0, 0, 0, false);
			ABPM_period_3 = new ABPMObj(0, 0, 0, false);
			ABPM_period_4 = new ABPMObj(0, 0, 0, false);
			ABPM_period_5 = new ABPMObj(0, 0, 0, false);
		}
		public override bool Equals(object obj)
		{
			if (this is null)
			{
				return obj is null;
			}
			if (obj is null)
			{
				return false;
			}
			// Runtime types must match exactly, so a derived instance never equals a base one even
			// with identical fields.
			if (!this.GetType().Equals(obj.GetType()))
			{
				return false;
			}
			ABPM_5ScheduleObj e = (ABPM_5ScheduleObj)obj;
			return this.ABPM_period_1 == e.ABPM_period_1 &&
				this.ABPM_period_2 == e.ABPM_period_2 &&
				this.ABPM_period_3 == e.ABPM_period_3 &&
				this.ABPM_period_4 == e.ABPM_period_4 &&
				this.ABPM_period_5 == e.ABPM_period_5 &&
				this.HI_infPressure == e.HI_infPressure &&
				this.SW_checkhide == e.SW_checkhide;
		}

		public override int GetHashCode()
		{
			return new
			{
				ABPM_period_1,
				ABPM_period_2,
				ABPM_period_3,
				ABPM_period_4,
				ABPM_period_5,
				HI_infPressure,
				SW_checkhide
			}.GetHashCode();
		}
		public static bool operator ==(ABPM_5ScheduleObj x, ABPM_5ScheduleObj y)
		{
			if (x is null)
			{
				return y is null;
			}
			return x.Equals(y);
		}
		public static bool operator != (ABPM_5ScheduleObj x, ABPM_5ScheduleObj y)
		{
			if (x is null)
			{
				return !(y is null);
			}
			return !x.Equals(y);
		}
	}

	public class ABPMObj
	{
		public int start { get; set; }
		public int end { get; set; }
		public int interval { get; set; }
		public bool silent { get; set; }
		public bool BP_meas_off { get; set; }
		public bool CBP_meas_off { get; set; }
		private bool _disable;
		/// <summary>
		/// Setting true overwrites start, end and interval with 255, while setting false restores
		/// nothing, so a period re-enabled after disabling keeps 255 in all three until they are
		/// reassigned.
		/// </summary>
		public bool disable { get { return _disable; } set { _disable = value; if (value) { start = 255; end = 255; interval = 255; } } }
		/// <summary>
		/// The _reminder argument goes into silent, and both measurement-off flags stay false.
		/// </summary>
		public ABPMObj(int _start, int _end, int _interval, bool _reminder)
		{
			start = _start;
			end = _end;
			interval = _interval;
			silent = _reminder;
			// This goes through the setter with false, so the start, end and interval just
			// assigned are kept.
			disable = false;
		}
		public override bool Equals(object obj)
		{
			if (this is null)
			{
				return obj is null;
			}
			if (obj is null)
			{
				return false;
			}
			if (!this.GetType().Equals(obj.GetType()))
			{
				return false;
			}
			ABPMObj e = (ABPMObj)obj;
			return this.start == e.start &&
				this.end == e.end &&
				this.interval == e.interval &&
				this.silent == e.silent &&
				this.BP_meas_off == e.BP_meas_off &&
				this.CBP_meas_off == e.CBP_meas_off &&
				this._disable == e._disable;
		}
		public static bool operator ==(ABPMObj x, ABPMObj y)
		{
			if (x is null)
			{
				return y is null;
			}
			return x.Equals(y);
		}
		public static bool operator !=(ABPMObj x, ABPMObj y)
		{
			if (x is null)
			{
				return !(y is null);
			}
			return !x.Equals(y);
		}
		public override int GetHashCode()
		{
			return new
			{
				start,
				end,
				interval,
				silent,
				BP_meas_off,
				CBP_meas_off,
				_disable
			}.GetHashCode();
		}
	}
}
