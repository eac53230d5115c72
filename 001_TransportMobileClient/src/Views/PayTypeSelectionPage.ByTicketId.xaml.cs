/*
 * Builds the list of payment options for a ticket: after checking the ticket exists in the local
 * database, it adds one row per active pass, then one direct-payment row with a fixed price, and
 * binds them to the list view. PayTypeRow holds either a pass or a payment, and its IsPass and
 * IsPay flags report which one is set.
 */
using System;
using Xamarin.Forms.Xaml;
using Prism.Commands;
using Prism.Navigation;
using DryIoc;
using Prism.Services;
using Newtonsoft.Json;
using Server.Client;

using TransportMobileClient.Models;

using NLog;
using TransportMobileClient.ViewModels;
using System.Collections.Generic;

namespace TransportMobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PayTypeSelectionPage : BaseContentPage 
	{
		#region Constructor

		public PayTypeSelectionPage (string ticketId)
		{
			try
			{
				InitializeComponent ();

				var ticketRow = App.CurrentApp.ClientDataBase.GetTicket(ticketId);
				// If the ticket is missing, the alert is shown and the constructor returns, so the
				// list view gets no items.
				if (ticketRow == null)
                {
					DisplayAlert("Ошибка!!", "Экземпляр билета не найден", "Ok");
					return;
                }

				var activePasses = App.CurrentApp.ClientDataBase.GetActivePasses();

				var payTypes = new List<PayTypeRow>();

				for (var i = 0; i < activePasses.Count; i++)
                {
					var item = activePasses[i];

					var row = new PayTypeRow()
					{
						Pass = item,
					};

					payTypes.Add(row);
				}


				// This row is added after all passes, so the list is never empty, even with no
				// active passes.
				payTypes.Add(new PayTypeRow()
				{
					Pay = new PayRow
					{
						Price = 3.4m,
					}
				});



				PayListView.ItemsSource = payTypes;
				PayListView.RowHeight = 130;

				PayListView.ItemSelected += (s, e) =>
				{
					// Clearing the selection after each pick leaves no row highlighted.
					PayListView.SelectedItem = null;
				};

			} 
			catch (Exception e)
			{
				// Failures are only logged, so the page still opens, possibly with an empty list.
				LogManager.GetCurrentClassLogger ().Error (e);
			}
		}

        #endregion
    }
}

namespace TransportMobileClient.ViewModels
{
	public class PayTypeRow
    {
		public ActivePassRow Pass { get; set; }

		public PayRow Pay { get; set; }

		/// <summary>
		/// Both flags are read from whichever property is non-null; if both are set, both are true.
		/// </summary>
		public bool IsPass => Pass != null;

		public bool IsPay => Pay != null;
	}

	public class PayRow
	{
		public decimal Price { get; set; }

		public bool IsPayBySbpVisible { get; set; }
	}
}
