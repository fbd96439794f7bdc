/*
 * Binder returned from LogAlarmService.OnBind that hands a bound client the service instance that
 * created it.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using Android.Hardware;

namespace EvbeRo
{
	public class LogAlarmBinder : Binder
	{
		LogAlarmService service;
		
		public LogAlarmBinder (LogAlarmService service)
		{
			this.service = service;
		}
		
		public LogAlarmService GetLogAlarmService()
		{
			return service;
		}
	}
}
