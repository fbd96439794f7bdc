/*
 * Lets the user pick one tracked asset or person and hands the choice back to the calling
 * activity. The "DataType" extra selects both the server query and the text returned on a click.
 * LoadData fetches the list asynchronously, then updateListView builds the visible list, and each
 * search-box change filters it again. lstEntities holds the full result, and lstViewable holds the
 * filtered list that the adapter and the click handler both index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;

using RestSharp;

namespace EvbeRo
{
	[Activity (Label = "Select Asset/Vehicle", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	class Selector_List : Activity
	{
		ListView lst;
		EditText txtSearch;
		AssetList_Adapter lstAdapter;
		ProgressDialog progress;

		List<TrackingEntityItem> lstEntities;
		List<TrackingEntityItem> lstViewable;
		TrackingEntityItem currentEntity;

		string DataType;
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Selector_List);

			lst = FindViewById<ListView>(Resource.Id.lstItems);
			txtSearch = FindViewById<EditText>(Resource.Id.txtSearch);

			// Expected values are "Assets" or "People"; any other value sends no dataType
			// parameter and returns only EntityID.
			DataType = Intent.GetStringExtra("DataType");

			LoadData();

			lst.TextFilterEnabled = true;

			lst.ItemClick += Entity_Item_Clicked;
			txtSearch.AfterTextChanged += txtSearch_Changed;
		}

		private void LoadData()
		{
			try
			{
				progress = ProgressDialog.Show(this, "Loading...", "Loading...", true);
				var ELDEDEXClient = new RestClient(SystemProperties.ELDEDEXConnectionString);
				var request = new RestRequest("API/DataAPI", Method.GET);

				request.AddHeader("CurrentContactID", SystemProperties.CurrentContactID.ToString ());
				request.AddHeader("AccessToken", SystemProperties.AccessToken);
				if(DataType == "Assets")
					request.AddParameter("dataType", "Dropdown_TrackingAssetsList");
				else if (DataType == "People")
					request.AddParameter("dataType", "Dropdown_TrackingPeopleList");
				request.AddParameter("actionName", "");

				ELDEDEXClient.ExecuteAsync<List<TrackingEntityItem>>(request, response => {
					// A null Data, as from a failed or unparsable response, becomes an empty list
					// so the filter and adapter still get a list.
					lstEntities = response.Data ?? new List<TrackingEntityItem>();
					lstViewable = lstEntities;
					// The adapter is rebuilt through RunOnUiThread because the response callback
					// need not run on the UI thread.
					RunOnUiThread(new Java.Lang.Runnable(updateListView));
					progress.Dismiss();
				});
			}
			catch(Exception)
			{

			}
		}

		public void SetupAdapter()
		{
			lstAdapter = new AssetList_Adapter (this, lstViewable);

			lst.Adapter = lstAdapter;
		}

		void Entity_Item_Clicked (object sender, AdapterView.ItemClickEventArgs e)
		{
			// Positions refer to lstViewable, the filtered list on screen, not to lstEntities.
			currentEntity = lstViewable [e.Position];

			var returnIntent = new Intent ();
			if (DataType == "Assets")
				returnIntent.PutExtra ("EntityDisplay", currentEntity.Text1 + " - " + currentEntity.Text2);
			else if (DataType == "People")
				returnIntent.PutExtra ("EntityDisplay", currentEntity.Text1);
			returnIntent.PutExtra ("EntityID", currentEntity.EntityID);
			SetResult (Result.Ok, returnIntent);
			Finish ();
		}

		void txtSearch_Changed(object sender, EventArgs e)
		{
			updateListView ();
		}

		void updateListView()
		{
			// Case-insensitive prefix match on Text1, so "tr" keeps "Truck 4" but drops "Big
			// truck".
			if (txtSearch.Text != "")
			{
				lstViewable = new List<TrackingEntityItem>();
				for (int i = 0; i < lstEntities.Count(); i++)
				{
					if (lstEntities[i].Text1.StartsWith(txtSearch.Text, true, null))
					{
						lstViewable.Add(lstEntities.ElementAt(i));
					}
				}
			}
			else
			{
				// An empty box makes lstViewable the same list instance as lstEntities.
				lstViewable = lstEntities;
			}

			SetupAdapter ();
		}
	}

	public class AssetList_Adapter: ArrayAdapter<TrackingEntityItem>
	{
		Activity context;

		public AssetList_Adapter(Activity context, IList<TrackingEntityItem> objects)
			: base(context, Android.Resource.Layout.SimpleListItem1, objects)
		{
			this.context = context;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Each call inflates a new CustomListItem row and fills both text fields.
			var view = context.LayoutInflater.Inflate(Resource.Layout.CustomListItem, null);
			var item = GetItem(position);
			view.FindViewById<TextView>(Resource.Id.Text1).Text = item.Text1;
			view.FindViewById<TextView>(Resource.Id.Text2).Text = item.Text2;
			return view;
		}
	}

	public class TrackingEntityItem
	{
		public int EntityID { get; set; }
		public string Text1 { get; set; }
		public string Text2 { get; set; }
	}
}
