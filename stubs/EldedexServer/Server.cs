// Small working replacement for the ELDEDEX Data Server (which cannot be had here): the routes the app calls, its
// contacts, assets and people from data.json beside it, access tokens, and the messages and fixes it is sent, in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EldedexServer
{
	public class Contact
	{
		public string UserName, Password, Name;
		public int ContactID;
	}

	public class Entity
	{
		public int EntityID { get; set; }
		public string Text1 { get; set; }
		public string Text2 { get; set; }
	}

	public class Data
	{
		public bool SecurityOn;
		public List<Contact> Contacts;
		public List<Entity> Assets, People;
	}

	public class MessageItem
	{
		public string Message { get; set; }
		public string SentDateTimeText { get; set; }
		public string MessageFrom { get; set; }
	}

	public record Fix(string Device, string Entity, double Latitude, double Longitude);

	public class Server
	{
		public readonly Data Data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
		public readonly List<Fix> Fixes = new List<Fix>();
		public WebApplication App { get; private set; }
		public string Url => App.Urls.First();

		readonly Dictionary<string, Contact> tokens = new Dictionary<string, Contact>();
		// device token -> the entity it tracks, as "type:id"
		readonly Dictionary<string, string> links = new Dictionary<string, string>();
		readonly Dictionary<string, List<MessageItem>> messages = new Dictionary<string, List<MessageItem>>();

		public static Server Start(params string[] args)
		{
			var server = new Server();
			var builder = WebApplication.CreateBuilder(args);
			builder.Logging.ClearProviders();
			server.App = builder.Build();
			server.App.MapMethods("/API/DataAPI/PerformAction", new[] { "GET", "POST" }, (Func<HttpContext, Task<IResult>>)server.PerformAction);
			server.App.MapGet("/API/DataAPI", (Func<HttpContext, IResult>)server.List);
			server.App.StartAsync().Wait();
			Console.WriteLine("ELDEDEX Data Server replacement listening on " + server.Url);
			return server;
		}

		async Task<IResult> PerformAction(HttpContext context)
		{
			string action = context.Request.Query["ActionName"];
			if (action == "IsSecurityOn")
				return Results.Text(Data.SecurityOn ? "true" : "false");
			if (action == "Logon")
				return Logon(JObject.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()));

			var contact = Authorize(context);
			if (contact == null)
				return Results.Unauthorized();
			var data = JObject.Parse(context.Request.Query["ActionData"].ToString() is var text && text != "" ? text : "{}");
			string device = (string)data["TransportDeviceToken"] ?? "";
			lock (this)
			{
				links.TryGetValue(device, out var tracked);
				switch (action)
				{
					case "SubmitTransportDeviceEntity":
						var entity = Find((string)data["EntityTrackingType"], (int?)data["EntityID"] ?? 0, contact);
						if (entity == null)
							return Results.BadRequest("UNKNOWN ENTITY");
						links[device] = entity;
						return Results.Text("OK");
					case "PostTransportDeviceLocation":
						if (tracked == null)
							return Results.BadRequest("UNKNOWN DEVICE");
						var fix = new Fix(device, tracked, (double)data["Latitude"], (double)data["Longitude"]);
						Fixes.Add(fix);
						Console.WriteLine("fix: " + fix.Entity + " at " + fix.Latitude + ", " + fix.Longitude + " from device " + device);
						return Results.Text("OK");
					case "GetTransportDeviceMessageList":
						return Json(tracked != null && messages.TryGetValue(tracked, out var list) ? list : new List<MessageItem>());
					case "PostIncomingTransportMessage":
						if (tracked == null)
							return Results.BadRequest("UNKNOWN DEVICE");
						if (!messages.ContainsKey(tracked))
							messages[tracked] = new List<MessageItem>();
						messages[tracked].Add(new MessageItem { Message = (string)data["Message"], SentDateTimeText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), MessageFrom = contact.Name });
						return Results.Text("OK");
				}
			}
			return Results.BadRequest("UNKNOWN ACTION");
		}

		IResult Logon(JObject credentials)
		{
			var contact = Data.Contacts.FirstOrDefault(c => c.UserName == (string)credentials["UserName"] && c.Password == (string)credentials["Password"]);
			if (!Data.SecurityOn)
				contact ??= Data.Contacts[0];
			if (contact == null)
				return Results.Text("INVALID LOGIN");
			var token = Guid.NewGuid().ToString("N");
			lock (this)
				tokens[token] = contact;
			return Json(new { CurrentContactID = contact.ContactID, AccessToken = token });
		}

		IResult List(HttpContext context)
		{
			if (Authorize(context) == null)
				return Results.Unauthorized();
			string dataType = context.Request.Query["dataType"];
			return Json(dataType == "Dropdown_TrackingAssetsList" ? Data.Assets : dataType == "Dropdown_TrackingPeopleList" ? Data.People : new List<Entity>());
		}

		Contact Authorize(HttpContext context)
		{
			lock (this)
				return tokens.TryGetValue(context.Request.Headers["AccessToken"].ToString(), out var contact)
					&& contact.ContactID.ToString() == context.Request.Headers["CurrentContactID"] ? contact : null;
		}

		/// <summary>The tracked entity as "type:id"; "Track Me" is the logged-on contact.</summary>
		string Find(string type, int id, Contact contact)
		{
			if (type == "Track Me")
				return type + ":" + contact.ContactID;
			var list = type == "Track Assets/Vehicles" ? Data.Assets : type == "Track People" ? Data.People : null;
			return list != null && list.Any(e => e.EntityID == id) ? type + ":" + id : null;
		}

		static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");
	}
}
