using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	/// <summary>
	/// Page class for creating penalty details; only the designer wiring is present.
	/// </summary>
	public class PenaltyTableCreateDetail : Page
	{
		protected NavigationBar nbCreateNewPenaltyDetail;
		protected Grid gdAccountAddress;
		protected Label lblAddressService;
		protected GroupArea gaCreateNewPenaltyDetail;
		protected Label lblAccountService;
		protected GroupArea gaAccountAddress;
		protected GridColumn gcAccountAddressQualifiedColumn;
		protected Label Label1;
		protected RadioButtonArray rbaPenaltyModel;
		protected Label lblMonthly;
		protected Label lblPeriodic;
		protected Label lblOneTime;
		protected GridColumn gcServiceQualifiedColumn;

		/// <summary>
		/// Left empty; the Load event is still wired to it in InitializeComponent.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// InitializeComponent must run before base.OnInit so that the Load handler is attached
		/// before the page raises Load.
		/// </summary>
		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <SUMMARY>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </SUMMARY>
		private void InitializeComponent()
		{

			this.Load += new System.EventHandler(this.Page_Load);

		}
	}
}
