/*
 * Checks rules directly, without driving screens. Pause-window cases write the preferences, then
 * call the non-public TrackingService.IsTrackingDisabled through reflection on a fresh service.
 * Time-ago cases set a message's sent time an offset from now and read TimeAgoText.
 */
using System;
using System.Reflection;
using Xunit;

namespace EvbeRo.Tests
{
	/// <summary>The rules that the jobs rest on, in the branches the job tests do not take.</summary>
	public class RuleTests
	{
		// Times are hours from now, or taken as written.
		[Theory]
		[InlineData(false, "-1", "1", false)]
		[InlineData(true, "-1", "1", true)]
		[InlineData(true, "1", "1", false)]
		[InlineData(true, "0900", "1", false)]
		[InlineData(true, "-1", "", false)]
		public void PauseWindow_HoldsNowOnlyWhenOnAndWellFormed(bool on, string from, string to, bool paused)
		{
			// Launch false gives a device and preferences with the app not running.
			using var phone = new Phone().Start(launch: false);
			phone.Device.Preferences.Edit().PutBoolean("DisableTracking", on)
				.PutString("DisableTrackingFromDate", Time(from)).PutString("DisableTrackingToDate", Time(to)).Commit();
			var isTrackingDisabled = typeof(TrackingService).GetMethod("IsTrackingDisabled", BindingFlags.NonPublic | BindingFlags.Instance);
			Assert.Equal(paused, isTrackingDisabled.Invoke(new TrackingService(), null));
		}

		/// <summary>
		/// Strings under three characters that parse as integers become HH:mm that many hours from
		/// now, so "-1" at 14:30 gives "13:30". "0900" and "" pass through as written, to test
		/// times that are not well formed.
		/// </summary>
		static string Time(string hours) => hours.Length < 3 && int.TryParse(hours, out var h) ? DateTime.Now.AddHours(h).ToString("HH:mm") : hours;

		[Theory]
		[InlineData(30, "30 seconds ago")]
		[InlineData(90, "a minute ago")]
		[InlineData(2000, "33 minutes ago")]
		[InlineData(4000, "an hour ago")]
		[InlineData(18000, "5 hours ago")]
		[InlineData(100000, "yesterday")]
		[InlineData(432000, "5 days ago")]
		[InlineData(2678400, "one month ago")]
		[InlineData(6480000, "2 months ago")]
		[InlineData(31449600, "one year ago")]
		[InlineData(63072000, "2 years ago")]
		public void TimeAgoText_NamesTheTimeSinceTheMessageWasSent(int seconds, string text)
		{
			// Sent times are written as yyyy-MM-dd HH:mm:ss; for example, 100000 seconds, just
			// over a day back, reads "yesterday".
			var item = new MessagingEntityItem { SentDateTimeText = DateTime.Now.AddSeconds(-seconds).ToString("yyyy-MM-dd HH:mm:ss") };
			Assert.Equal(text, item.TimeAgoText);
		}
	}
}
